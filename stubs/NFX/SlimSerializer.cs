// Stand-in for NFX's SlimSerializer (the NFX package is not served here): only the members that
// DataController calls. It hands on to DataContractSerializer and writes the object's type name ahead
// of the data; Deserialize reads the name back and builds only a type given to the constructor.
using System;
using System.IO;
using System.Runtime.Serialization;

namespace NFX.Serialization.Slim
{
    public class SlimSerializer
    {
        private readonly Type[] knownTypes;

        public SlimSerializer(params Type[] knownTypes)
        {
            this.knownTypes = knownTypes;
        }

        public void Serialize(Stream stream, object root)
        {
            Type type = root.GetType();
            new BinaryWriter(stream).Write(type.AssemblyQualifiedName);
            new DataContractSerializer(type).WriteObject(stream, root);
        }

        public object Deserialize(Stream stream)
        {
            string name = new BinaryReader(stream).ReadString();
            Type type = Array.Find(knownTypes, t => t.AssemblyQualifiedName == name) ?? throw new SerializationException("Unexpected type " + name);
            return new DataContractSerializer(type).ReadObject(stream);
        }
    }
}
