// Stand-in for the Unity engine: TextAsset, the text and bytes of a file under Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            data = bytes;
        }

        public string text => Encoding.UTF8.GetString(data);

        public byte[] bytes => data;

        public override string ToString() => text;
    }
}
