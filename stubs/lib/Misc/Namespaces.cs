// Stand-in declarations for outside namespaces that the scripts name only in `using` lines (no type from them is
// used): utility kits (CDTU.Utils, HoneyFramework, HoneyFramework.MVC.CdMsg, ExchangeUtils, SimpleJson, ArKit,
// UnityDirectory, Config), the PSD parser (Com.Rayark.Heart_Phone.PSD) and the OpenCV wrapper (Emgu.CV.Ocl).
namespace CDTU.Utils { }
namespace HoneyFramework { }
namespace HoneyFramework.MVC.CdMsg { }
namespace ExchangeUtils { }
namespace SimpleJson { }
namespace ArKit { }
namespace UnityDirectory { }
namespace Config { }
namespace Com.Rayark.Heart_Phone.PSD { }
namespace Emgu.CV.Ocl { }
