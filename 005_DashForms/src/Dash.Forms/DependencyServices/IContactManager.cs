// ReSharper disable once CheckNamespace

namespace Dash.Forms.DependencyServices
{
	public delegate void ContactSelectedHandler(string email);
	/// <summary>
	/// DisplayController returns nothing; a selected email arrives through the OnEmailSelected
	/// callback, so set it first.
	/// </summary>
	public interface IContactManager
	{
		void DisplayController();
		ContactSelectedHandler OnEmailSelected { get; set; }
	}
}
