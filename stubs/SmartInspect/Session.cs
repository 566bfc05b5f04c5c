// Stand-in for Gurock.SmartInspect (a commercial logging library that no registry serves): the Session
// members the product calls, each writing one line to the standard error stream.
using System;
using Newtonsoft.Json;

namespace Gurock.SmartInspect
{
    public class Session
    {
        private readonly string _name;

        public Session(string name)
        {
            _name = name;
        }

        private void Write(string level, string title, string text)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {_name}: {title}{(text == null ? "" : " " + text)}");
        }

        public void LogException(string title, Exception ex) => Write("Error", title, ex.ToString());
        public void LogError(string title) => Write("Error", title, null);
        public void LogMessage(string title) => Write("Message", title, null);
        public void LogString(string name, string value) => Write("Message", name, value);
        public void LogSql(string title, string sql) => Write("Sql", title, sql);

        public void LogObject(string title, object instance) =>
            Write("Object", title, JsonConvert.SerializeObject(instance, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
    }
}
