// Stand-in for the test framework's global variables: a plain name-to-value store.
using System.Collections.Generic;

namespace QC.QTMInterface
{
    public static class GlobalInformation
    {
        static readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public static object GetGlobalVariable(string name)
        {
            object value;
            _variables.TryGetValue(name, out value);
            return value;
        }

        public static void SetGlobalVariable(string name, object value)
        {
            _variables[name] = value;
        }
    }
}
