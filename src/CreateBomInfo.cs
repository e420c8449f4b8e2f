/*
 * Carries an item id, description, Rid and ExpCfgId together with a CreateAndOverwrite flag; it
 * holds data only.
 */
namespace Renlerio.NetSuite.Core
{
    public class CreateBomInfo
    {
        private string _itemId;
        private string _itemDescription;
        private string _rid;
        private string _expCfgId;

        /// <summary>
        /// This constructor leaves every field null and CreateAndOverwrite false, whereas the other
        /// constructor defaults the flag to true.
        /// </summary>
        public CreateBomInfo()
        {
        }

        public CreateBomInfo(string itemId, string itemDescription, string rid, string expCfgId, bool createAndOverwrite = true)
        {
            _itemId = itemId;
            _itemDescription = itemDescription;
            _rid = rid;
            _expCfgId = expCfgId;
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

        public string ExpCfgId
        {
            get { return _expCfgId; }
            set { _expCfgId = value; }
        }

        public bool CreateAndOverwrite { get; set; }
    }
}
