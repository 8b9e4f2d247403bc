// Stand-in for restoring a SQL Server database backup: loads the rows of a JSON data file into the in-memory database of a connection string.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace System.Data.Objects
{
    public static class InMemoryDatabase
    {
        public static void Restore(string connectionString, string path)
        {
            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                var rows = doc.RootElement.EnumerateObject().SelectMany(t => t.Value.EnumerateArray()
                    .Select(r => r.Deserialize(FindType(t.Name), options))).ToList();
                Database.Get(connectionString).Load(rows);
            }
        }
        private static Type FindType(string name)
        {
            for (int pass = 0; pass < 3; pass++)
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type != null)
                    return type;
                foreach (var r in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToList())
                {
                    try
                    {
                        Assembly.Load(r);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            throw new TypeLoadException(name);
        }
    }
}
