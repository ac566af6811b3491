/*
 * Entity row holding an integer schema version, keyed by Id.
 */
using System;

namespace CustomersCanvas.Core.Data
{
    public class SchemaInfo
    {
        public int Id { get; set; }
        public int Version { get; set; }
    }
}
