/*
 * Wraps a single integer resource version; Empty is 0 and ResVersionStr is the number as text, so
 * 12 gives "12".
 */
namespace ObsaTo
{
    public class ResVersion
    {
        public static ResVersion Empty = new ResVersion(0);

        public int ResVersionNumber
        {
            get;
            private set;
        }

        public ResVersion(int resVersionNumber)
        {
            this.ResVersionNumber = resVersionNumber;
        }

        public string ResVersionStr
        {
            get
            {
                return string.Format("{0}", ResVersionNumber);
            }
        }
    }
}
