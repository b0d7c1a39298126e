// Stand-in for Polenter SharpSerializer (not served): the members 009's CloneObject uses, writing the object's
// fields with the framework's binary formatter.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Polenter.Serialization.Advanced
{
    public class PropertyProvider
    {
        public bool IncludePrivateProps { get; set; }
    }
}

namespace Polenter.Serialization
{
    public class SharpSerializer
    {
        public Advanced.PropertyProvider PropertyProvider { get; set; } = new Advanced.PropertyProvider();
        public void Serialize(object data, Stream stream) => new BinaryFormatter().Serialize(stream, data);
        public object Deserialize(Stream stream) => new BinaryFormatter().Deserialize(stream);
    }
}
