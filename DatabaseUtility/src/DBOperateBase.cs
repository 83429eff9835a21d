/*
 * Holds the shared base for database wrappers and an item type for batched statements. In a batch,
 * HasNewID asks for the newly inserted row id, and ★ marks where that id is substituted.
 */
namespace DatabaseUtility
{
    public abstract class DBOperateBase
    {
        public string ConnectString { get; protected set; }

        public const string IdentityIDSymbol = "★";


        protected DBOperateBase()
        {
        }
    }

    public struct SqlStringItem
    {
        public string SqlString;
        public bool HasNewID;

        public SqlStringItem(string strsql, bool hasNewID)
        {
            SqlString = strsql;
            HasNewID = hasNewID;
        }
    }
}
