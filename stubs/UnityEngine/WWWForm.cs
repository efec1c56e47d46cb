// Stand-in for Unity's engine (UnityEngine): a web form that holds its fields.
using System.Collections.Generic;

namespace UnityEngine {
    public class WWWForm {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public void AddField(string name, string value) { fields[name] = value; }
        public void AddBinaryData(string name, byte[] data, string fileName) { fields[name] = data; }
    }
}
