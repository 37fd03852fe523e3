using System;

namespace IndexCommons.Lucene
{
    public class Operation
    {
        /// <summary>
        /// Kind of operation.
        /// </summary>
        public OperationType Type { get; set; }       // Typ der Operation 
        /// <summary>
        /// For single operations, the term, which may still need to be typed.
        /// </summary>
        public string Term { get; set; }              // Bei atomaren Operationen der Begriff, der evtl. noch typisiert werden muss
        public string Field { get; set; }
        /// <summary>
        /// Child operations; only present on compound operations.
        /// </summary>
        public Operation[] Children { get; set; }    // Teil-Operationen (Nur bei zusammengesetzten Operationen vorhanden)
        public int Position { get; set; }
    }
}
