using System.IO;
using System.Xml.Serialization;

namespace CellularMeter.Engine
{
    /// <summary>
    /// XML load and save helpers for whole objects.
    /// </summary>
    public static class Serialization
    {
        public static T Load<T>(string _file)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            // A missing file throws here, before the try block.
            TextReader file = new StreamReader(_file);
            T _class = default(T);

            try
            {
                // Any failure is rethrown as a bare exception so callers only learn the file is
                // unusable.
                _class = (T)xml.Deserialize(file);
            }
            catch
            {
                file.Close();

                // по файлу невозможно восстановить конфигурацию, будем быстро удалять его
                throw new System.Exception();
            }

            file.Close();

            return _class;
        }

        public static void Save<T>(T data, string _file)
        {
            XmlSerializer xml = new XmlSerializer(typeof(T));
            // The file is overwritten each time.
            TextWriter file = new StreamWriter(_file);
            xml.Serialize(file, data);
            file.Close();
        }
    }
}
