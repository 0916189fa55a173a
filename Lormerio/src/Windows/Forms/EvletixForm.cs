namespace Lormerio.Windows.Forms
{
	using System;
	using System.Windows.Forms;
	using System.Collections;
	using System.Runtime.InteropServices;

	/// <summary>
    /// This is a class that retains information about the forms availble for this manager to open and close.
	/// </summary>	
	[ComVisible(false)]
	public class EvletixForm		   
	{
		internal string m_ID;
		internal Form m_evletixForm = null;

        /// <summary>
        /// Constructor
        /// </summary>
		public EvletixForm(string  ID, Form evletixForm)
		{
			m_ID = ID;
			m_evletixForm = evletixForm;
		}

		public override string ToString()
		{
			return m_ID;
		}

        public override int GetHashCode()
		{
			// The hash comes from the object, not the ID, so two equal entries can hash
			// differently when used as hash keys.
			return base.GetHashCode();
		}

		public override bool Equals(Object otherObj)
		{
			// Equality compares only the ID text, so Remove in EvletixFormList matches the first entry
			// whose ID is equal, not necessarily the same instance.
			return ((EvletixForm)otherObj).m_ID == m_ID;
		}

        /// <summary>
        /// Gets my ID
        /// </summary>
		public string ID
		{	   
			get
			{
				return m_ID;
			}
		}


        /// <summary>
        /// Gets my _Form
        /// </summary>
        public Form _Form
        {
            get
            {
                return m_evletixForm;
            }
        }
	}

	[ComVisible(false)]
	public class EvletixFormList : CollectionBase
	{
		public EvletixForm this[int index]
		{
			get
			{
				return (EvletixForm) InnerList[index];
			}
		}

		public EvletixForm GetEvletixFormFromID(string ID)
		{
			// Lookup is a linear scan and returns the first match; a duplicate ID added later is
			// never found while an earlier one is listed.
			for(int i=0; i<Count; i++)
			{
				// Throws if the stored ID is null, since Equals is called on it.
				if(this[i].ID.Equals(ID))
				{
					return this[i];
				}
			}
			return null;
		}


		public Form GetFormFromID(string ID)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i].ID.Equals(ID))
				{
					return this[i]._Form;
				}
			}
			return null;
		}

        public int Add(EvletixForm form)
		{
			return InnerList.Add(form);
		}

		public void Remove(EvletixForm form)
		{
			InnerList.Remove(form);
		}
	}
}
