/*
 * Base type for loaded tables; when TryPrepare returns false, TableManager discards the table.
 */
namespace Telreto.ProjectD.Framework.Tables {
    public class BaseTable {
        public virtual bool TryPrepare () {
            return true;
        }
    }
}
