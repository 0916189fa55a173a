using System;
using System.Collections;
using System.Text;

namespace Lormerio.Platforms.CobOS.XPort
{
    /// <summary>
    /// A respresentation of an email recipient, giving the email address to where to send email.
    /// </summary>
    /// <see cref="EmailTrigger"/>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EmailRecipient : GlobalizedObject
    {
        /// <summary>
        /// Public and set only in the constructor; EmailAddress's setter dereferences it, so a
        /// recipient built with a null device cannot be edited.
        /// </summary>
        public XPortDevice m_device;
        internal string m_emailAddress;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">XPortDevice.</param>
        public EmailRecipient(XPortDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Returns one of the email addresses, or "Recipient" if email address is null or empty.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null and empty addresses both show the localized "Recipient" label, so several empty
            // recipients display identically.
            if ((m_emailAddress != null) && (m_emailAddress.Length != 0))
            return m_emailAddress;
            else
            return Lormerio.Common.EvletixResource.GetString("CollectionForm", "EmailRecipient");
        }

        /// <summary>
        /// The email address to where the email is to be sent, up to 48 characters.
        /// </summary>
        [System.ComponentModel.Category("Email"),
        System.ComponentModel.Description("The email address to where the email is to be sent, up to 48 characters.")]
        public string EmailAddress
        {
            get
            {
                return m_emailAddress;
            }
            set
            {
                // Checked with a limit of 49 before storing, so a value that fails validation is
                // never assigned.
                m_device.ValidateStringLength(value, 49);
                m_emailAddress = value;
                // Recipients raise m_modified5, while triggers use m_modified6. Both set
                // m_collectionModified, so edits to either kind are tracked separately yet also
                // mark the whole collection as changed.
                m_device.m_modified5 = true;
                m_device.m_collectionModified = true;
            }
        }
    }

    /// <summary>
    /// A list of email recipients.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EmailRecipientCollection : System.Collections.ReadOnlyCollectionBase
    {
        /// <summary>
        /// Gets an indexer of an <see cref="EmailRecipient"/> in this collection.
        /// </summary>
        /// <value>The <see cref="EmailRecipient"/>.</value>
        /// <remarks>The index ranges from zero to <see cref="System.Collections.CollectionBase.Count"/> minus one.</remarks>
        public EmailRecipient this[int index]
        {
            get { return (EmailRecipient)InnerList[index]; }
        }

        /// <summary>
        /// Adds a <see cref="EmailRecipient"/> to this collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(EmailRecipient item)
        {
            // Items are kept in insertion order, and the indexer relies on that order. No
            // duplicate or null check is made.
            InnerList.Add(item);
        }
    }
}
