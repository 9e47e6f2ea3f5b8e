/*
 * Lists the database names of the instance in connectionSettings through a SqlAdapter on master,
 * which leaves out tempdb and sorts by name.
 */
using System.Collections.Generic;

namespace TalreRix.SharedLocalBLL
{
    public class DbNameExtractor
    {
        public virtual List<string> GetExistingDbNames(TalreRix.SharedLocalBLL.DAL.ConnectionSettings connectionSettings)
        {
            using (var adapter = new SqlAdapter(connectionSettings.GetSqlConnectionString("master")))
            {
                adapter.Open();

                var result = adapter.GetDbNames();

                return result;
            }
        }
    }
}
