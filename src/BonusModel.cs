using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plain data for one bonus: its id, its name and the score it awards.
/// </summary>
public class BonusModel 
{
	/// <summary>
	/// 赋值.
	/// </summary>
	/// <param name="_id">ID.</param>
	/// <param name="_name">名称.</param>
    /// <param name="_reward">得分.</param>
	public BonusModel (int _id, string _name, int _reward)
	{
		this.Id = _id;
		this.Name = _name;
	    this.Reward = _reward;
	}

	/// <summary>
	/// Gets or sets the identifier.
	/// </summary>
	/// <value>The identifier.</value>
	public int Id { get;  set;}
	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name { get; set;}
	
    public int Reward { get; set; }
}
