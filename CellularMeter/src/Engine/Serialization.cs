/*
 * Loads and saves objects of any type as XML files through XmlSerializer. Load closes the reader
 * on both paths and turns any deserialization failure into a plain Exception.
 */
using System.IO;
using System.Xml.Serialization;

namespace CellularMeter.Engine
{
    public static class Serialization
    {
        public static T Load<T>(string fileName)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            // The file is opened outside the try, so a missing file raises its own exception.
            TextReader file = new StreamReader(fileName);
            T result = default(T);

            try
            {
                result = (T)xml.Deserialize(file);
            }
            catch
            {
                file.Close();

                // по файлу невозможно восстановить конфигурацию, будем быстро удалять его
                throw new System.Exception();
            }

            file.Close();

            return result;
        }

        public static void Save<T>(T data, string fileName)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            // Without append, the StreamWriter replaces any existing file contents.
            TextWriter file = new StreamWriter(fileName);
            xml.Serialize(file, data);
            file.Close();
        }
    }
}
