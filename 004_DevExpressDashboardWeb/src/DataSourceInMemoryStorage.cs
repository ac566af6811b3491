/*
 * Holds data source definitions as XML documents in a dictionary keyed by ID and exposes them
 * through IDataSourceStorage. Overloads without an ID assign a new GUID string, and overloads that
 * take an element wrap it as the root of a new document.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DevExpress.DashboardWeb {
    public class DataSourceInMemoryStorage : IDataSourceStorage {
        Dictionary<string, XDocument> dataSources = new Dictionary<string, XDocument>();

        public void RegisterDataSource(XElement rootElement) {
            RegisterDataSource(Guid.NewGuid().ToString(), rootElement);
        }

        public void RegisterDataSource(XDocument document) { 
            RegisterDataSource(Guid.NewGuid().ToString(), document); 
        }

        public void RegisterDataSource(string dataSourceId, XElement rootElement) { 
            RegisterDataSource(dataSourceId, new XDocument(new[] {rootElement}));
        }

        public void RegisterDataSource(string dataSourceId, XDocument document) { 
            // Registering an existing ID replaces the stored document.
            dataSources[dataSourceId] = document; 
        }
        IEnumerable<string> IDataSourceStorage.GetDataSourcesID() {
            return dataSources.Keys;
        }

        XDocument IDataSourceStorage.GetDataSource(string dataSourceID) {
            // An unknown ID throws KeyNotFoundException instead of returning null.
            return dataSources[dataSourceID];
        }
    }
}
