namespace Renlerio.NetSuite.Core
{
    using System.Linq;

    /// <summary>
    /// A custom field holding list or record references, addressed by internal id or script id.
    /// </summary>
    public sealed class NsFieldListRef : NsMultiFieldRef
    {
        public NsFieldListRef(string internalId, string scriptId, NsListOrRecordRef[] list) : base(internalId)
        {
            ScriptId = scriptId;
            List = list ?? new NsListOrRecordRef[0];
        }

        public string ScriptId { get; private set; }

        public NsListOrRecordRef[] List { get; private set; }

        /// <summary>
        /// Appends a reference to the list and raises PropertyChanged.
        /// </summary>
        public void AddItemList(NsListOrRecordRef item)
        {
            List = List.Concat(new[] { item }).ToArray();
            RaisePropertyChanged(nameof(List));
        }
    }
}
