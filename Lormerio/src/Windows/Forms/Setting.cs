namespace Lormerio.Windows.Forms
{
	/// <summary>
	/// One named value kept in Settings, with an optional description and category.
	/// </summary>
	public class Setting
	{
		public string Name;
		public object Value;
		public string Description;
		public string Category;

		public Setting(object value, string description, string category)
		{
			Value = value;
			Description = description;
			Category = category;
		}
	}
}
