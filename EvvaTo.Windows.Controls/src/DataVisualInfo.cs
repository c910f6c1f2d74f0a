using System;


namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Encapsulates information about the data visualization
	/// methods chosen by the enclosing control.
	/// </summary>
	internal class DataVisualInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataVisualInfo"/> class.
		/// </summary>
		/// <param name="displayMemberPath">
		/// A <see cref="String"/> that represents the path to the display member.
		/// Can be <c>null</c> if the <paramref name="isDataTemplateSet"/> parameter is <c>true</c>.
		/// </param>
		/// <param name="isDataTemplateSet">
		/// A <see cref="Boolean"/> that indicates whether a data template has been set or not.
		/// If <c>true</c> then the <paramref name="displayMemberPath"/> parameter
		/// must be <c>null</c>.
		/// </param>
		public DataVisualInfo(string displayMemberPath, bool isDataTemplateSet)
		{
			// The rule that only one of the two is set is not checked here;
			// DataVisualStructureConverter throws when both are present.
			this.DisplayMemberPath = displayMemberPath;
			this.IsDataTemplateSet = isDataTemplateSet;
		}



		/// <summary>
		/// Gets the path to the display member.
		/// Can be <c>null</c> if the <see cref="IsDataTemplateSet"/> property is <c>true</c>.
		/// </summary>
		public string DisplayMemberPath
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether a data template has been set or not.
		/// </summary>
		public bool IsDataTemplateSet
		{
			get;
			private set;
		}
	}
}
