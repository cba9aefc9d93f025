using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace OutlookAddIn.Util {
    /// <summary>
    /// Copies [Serializable] objects through a binary round trip; [NonSerialized] fields come back
    /// as their defaults.
    /// </summary>
    public static class ClassUtils {
        public static T DeepCopy<T>(T pSource) {
            using (MemoryStream stream = new MemoryStream()) {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, pSource);
                stream.Position = 0;

                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
