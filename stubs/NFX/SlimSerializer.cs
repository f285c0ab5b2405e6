// Stand-in for NFX's SlimSerializer (the NFX package is not served here): only the two members that
// DataController calls. It hands on to DataContractSerializer and writes the object's type name ahead
// of the data, since Deserialize is given no type by its caller.
using System;
using System.IO;
using System.Runtime.Serialization;

namespace NFX.Serialization.Slim
{
    public class SlimSerializer
    {
        public void Serialize(Stream stream, object root)
        {
            Type type = root.GetType();
            new BinaryWriter(stream).Write(type.AssemblyQualifiedName);
            new DataContractSerializer(type).WriteObject(stream, root);
        }

        public object Deserialize(Stream stream)
        {
            Type type = Type.GetType(new BinaryReader(stream).ReadString(), true);
            return new DataContractSerializer(type).ReadObject(stream);
        }
    }
}
