namespace Renlerio.NetSuite.Core
{
    using System.ComponentModel;

    /// <summary>
    /// Any NS Ref class. Name, internalId.
    /// </summary>
    public abstract class NsMultiFieldRef : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NsMultiFieldRef"/> class.
        /// </summary>
        /// <param name="internalId">The internal identifier.</param>
        protected NsMultiFieldRef(string internalId)
        {
            // Fixed at construction; only derived classes can raise PropertyChanged.
            InternalId = internalId;
        }

        /// <summary>
        /// Gets the internal identifier.
        /// </summary>
        public string InternalId { get; private set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between check and call
            // cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
