/*
 * Carries data for one work order: an optional reference to an existing order, item id,
 * description, Rid, a line number and a CreateAndOverwrite flag; it holds data only.
 */
using System;
using System.Collections.Generic;

namespace Renlerio.NetSuite.Core
{
    public class CreateWorkOrderInfo
    {
        private NsRecordRef _existingWorkOrderRef;
        private String _itemId;
        private String _itemDescription;
        private String _rid;
        private int _expLineNum;
        private List<CreateWorkOrderInfo> _workOrders;

        /// <summary>
        /// This constructor leaves every field unset and CreateAndOverwrite false, whereas the
        /// other constructor defaults the flag to true.
        /// </summary>
        public CreateWorkOrderInfo()
        {
        }

        public CreateWorkOrderInfo(NsRecordRef existingWorkOrderRef, string itemId, string itemDescription, string rid, bool createAndOverwrite = true)
        {
            _existingWorkOrderRef = existingWorkOrderRef;
            _itemId = itemId;
            _itemDescription = itemDescription;
            _rid = rid;
            CreateAndOverwrite = createAndOverwrite;
        }

        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        public string ItemDescription
        {
            get { return _itemDescription; }
            set { _itemDescription = value; }
        }

        public string Rid
        {
            get { return _rid; }
            set { _rid = value; }
        }

        /// <summary>
        /// Neither constructor sets this value, so it stays 0 until assigned.
        /// </summary>
        public int ExpLineNum
        {
            get { return _expLineNum; }
            set { _expLineNum = value; }
        }

        /// <summary>
        /// It has no setter, so it can be given only through the constructor.
        /// </summary>
        public NsRecordRef ExistingWorkOrderRef
        {
            get { return _existingWorkOrderRef; }
        }

        public List<CreateWorkOrderInfo> WorkOrders
        {
            get { return _workOrders; }
        }

        public bool CreateAndOverwrite { get; set; }
    }
}
