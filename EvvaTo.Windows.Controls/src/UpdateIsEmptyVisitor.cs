using System;
using System.Collections;
namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Visits a wrapped category and updates its <see cref="IVisitableCategoryWrapper.IsEmpty"/> property.
	/// </summary>
	internal class UpdateIsEmptyVisitor : ICategoryWrapperVisitor
	{
		/// <summary>
		/// Visits the specified category wrapper.
		/// </summary>
		/// <param name="categoryWrapper">The visited category wrapper.</param>
		public void Visit(IVisitableCategoryWrapper categoryWrapper)
		{
			if (categoryWrapper == null)
			{
				throw new ArgumentNullException("categoryWrapper");
			}

			// Null category items count as empty rather than as an error.
			if (categoryWrapper.CategoryItems == null)
			{
				categoryWrapper.IsEmpty = true;
				return;
			}

			// Only the first element is checked, so a lazy or very large sequence is not walked in
			// full.
			IEnumerator enumerator = categoryWrapper.CategoryItems.GetEnumerator();
			categoryWrapper.IsEmpty = !enumerator.MoveNext();
		}
	}
}
