/*
 * Keeps one static list of forms shared by every caller, keyed by ID text; Add wraps a form, while
 * GetForm and Remove act on the first entry whose ID matches, or do nothing or return null when
 * none does.
 */
namespace Lormerio.Windows.Forms
{
	using System.Runtime.InteropServices;

	#region Mediator Class Definition

	/// <summary>
	/// The Mediator class. Keeps track of the active forms by their ID.
	/// </summary>
	[ComVisible(false)]
	public class Mediator
	{
		private static EvletixFormList m_activeForms = new EvletixFormList();

		public static void Add ( string ID, System.Windows.Forms.Form evletixForm)
		{
			EvletixForm newForm = new EvletixForm(ID, evletixForm);
			// Duplicate IDs are accepted, so a later form with the same ID is hidden behind the
			// first.
			m_activeForms.Add(newForm);
		}

		public static void Remove ( string ID )
		{
			EvletixForm evletixForm = m_activeForms.GetEvletixFormFromID(ID);

			if (evletixForm != null )
			{
				m_activeForms.Remove(evletixForm);
			}
		}

		public static System.Windows.Forms.Form GetForm( string ID)
		{
			return m_activeForms.GetFormFromID(ID);
		}
    }
	#endregion
}
