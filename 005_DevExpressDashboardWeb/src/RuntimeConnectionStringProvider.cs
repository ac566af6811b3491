/*
 * Supplies named connection parameters to the data source wizard from a dictionary given at
 * construction, using each name as both key and description.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Web;

namespace DevExpress.DashboardWeb {
    public class RuntimeConnectionStringProvider :IDataSourceWizardConnectionStringsProvider {
        public Dictionary<string, DataConnectionParametersBase> ConnectionParameters { get; set; }
        public RuntimeConnectionStringProvider(Dictionary<string, DataConnectionParametersBase> connectionParametres) {
            // Keeps the caller's dictionary itself, not a copy, so later changes to it show up
            // here.
            this.ConnectionParameters = connectionParametres;
        }
        public Dictionary<string, string> GetConnectionDescriptions() {
            // Throws if ConnectionParameters is null; otherwise each key maps to itself, so
            // {"Sales": p} yields {"Sales": "Sales"}.
            return ConnectionParameters.Keys.ToDictionary(x => x, x => x);
        }
        public DataConnectionParametersBase GetDataConnectionParameters(string name){
            // The dictionary indexer throws KeyNotFoundException for an unknown name rather than
            // returning null.
            return ConnectionParameters[name];
        }
    }
}
