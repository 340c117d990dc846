/*
 * One node of a tree: a SymbolGroup has a name, a count, and its children in a dictionary keyed by
 * string, plus a separate list of strings.
 */
using System.Collections.Generic;

namespace TWBatchOrderBox
{
    public class SymbolGroup
    {
        public string strGroupName;
        public int nPointCount;
        public Dictionary<string,SymbolGroup> dict_NextLevel = new Dictionary<string, SymbolGroup>();
        public List<string> list_NextLevel = new List<string>();
         
        public SymbolGroup()
        {
            this.strGroupName = "";
            this.nPointCount = 0;
        }

        /// <summary>
        /// Empties both child collections without clearing the removed child groups themselves.
        /// </summary>
        public void ClearData()
        {
            dict_NextLevel.Clear();
            list_NextLevel.Clear();
            strGroupName = "";
            nPointCount = 0;
        }
    }
}
