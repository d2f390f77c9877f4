/*
 * Holds a snapshot of one tree: its ID, start time, a hashtable of tree data, linked file names
 * keyed by string, and a test index. The constructor puts the collections into new containers. A
 * private helper copies an object through binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace XmlForDB
{
    #region TreeInfo
    public class TreeInfo
    {
        DateTime treeStartTime;
        Hashtable treeData;
        string treeID;

        string testIndex;

        Dictionary<string, List<string>> linkedFileNames;

        public DateTime TreeStartTime
        {
            get { return treeStartTime; }
            set { treeStartTime = value; }
        }
        public Hashtable TreeData
        {
            get { return treeData; }
            set { treeData = value; }

        }
        public string TreeID
        {
            get { return treeID; }
            set { treeID = value; }
        }

        /// <summary>
        /// test index
        /// </summary>
        public string TestIndex
        {
            get { return testIndex; }
            set { testIndex = value; }
        }

        /// <summary>
        /// linked file names
        /// </summary>
        public Dictionary<string, List<string>> LinkedFileNames
        {
            get { return linkedFileNames; }
            set { linkedFileNames = value; }
        }

        public TreeInfo(string treeId, DateTime treeStartTime, Hashtable treeData, Dictionary<string, List<string>> currLinkedFileNames, string testIndex)
        {
            //This reconstructs a treedata
            TreeStartTime = treeStartTime;
            TreeID = string.Copy(treeId);
            // Only the outer map is copied, so the List<string> values are the same instances the
            // caller holds and edits to them show in both. A null dictionary, hashtable or string
            // throws here.
            LinkedFileNames = new Dictionary<string, List<string>>(currLinkedFileNames);
            TreeData = new Hashtable(treeData);
            TestIndex = string.Copy(testIndex);
        }

        /// <summary>
        /// The stream is rewound to position 0 before Deserialize so reading starts at the
        /// serialized bytes. Every object in the graph must be serializable or Serialize throws.
        /// </summary>
        object CopyObj(object source)
        {
            //this function copies an object and returns the copy
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(ms, source);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            return formatter.Deserialize(ms);
        }

    }
    #endregion
}
