/*
 * Pairs one Test with a list of child tests. Each instance is numbered from a static counter
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using QC.QTMXmlSchema;

namespace XmlForDB
{
    public class TestFolderStructureData
    {
        static int _index;

        public TestFolderStructureData()
        {
            Children = new List<Test>();
            // Post-increment means the first instance gets Index 0 and the next gets 1; Index can
            // still be overwritten later.
            Index = _index++;
        }

        /// <summary>
        /// index
        /// </summary>
        public int Index { get; set; }
        
        /// <summary>
        /// test
        /// </summary>
        public Test Test { get; set; }

        /// <summary>
        /// children
        /// </summary>
        public List<Test> Children { get; set; }
    }
}
