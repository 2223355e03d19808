// Stand-in for IIS's Microsoft.Web.Administration (ServerManager, Sites, ApplicationPools), which
// can't be had off Windows. Only the members SiteRestart calls. The sites and app pools live in a
// small text file that the environment variable WEB_ADMINISTRATION_FILE points at: one line per
// object, "site|pool <TAB> name <TAB> state". Stop and Start write the new state to it at once.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting, Started, Stopping, Stopped, Unknown }

    public class ServerManager : IDisposable
    {
        private readonly string file = Environment.GetEnvironmentVariable("WEB_ADMINISTRATION_FILE") ?? "applicationHost.txt";

        public ServerManager()
        {
            Sites = new List<Site>();
            ApplicationPools = new List<ApplicationPool>();
            foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3) continue;
                ObjectState state = (ObjectState)Enum.Parse(typeof(ObjectState), parts[2]);
                if (parts[0] == "site") Sites.Add(new Site(this, parts[1], state));
                else if (parts[0] == "pool") ApplicationPools.Add(new ApplicationPool(this, parts[1], state));
            }
        }

        public List<Site> Sites { get; private set; }

        public List<ApplicationPool> ApplicationPools { get; private set; }

        internal void Save()
        {
            List<string> lines = new List<string>();
            Sites.ForEach(x => lines.Add("site\t" + x.Name + "\t" + x.State));
            ApplicationPools.ForEach(x => lines.Add("pool\t" + x.Name + "\t" + x.State));
            File.WriteAllLines(file, lines.ToArray());
        }

        public void Dispose() { }
    }

    public class Site
    {
        private readonly ServerManager manager;

        internal Site(ServerManager manager, string name, ObjectState state)
        {
            this.manager = manager;
            Name = name;
            State = state;
        }

        public string Name { get; private set; }

        public ObjectState State { get; private set; }

        public void Start() { State = ObjectState.Started; manager.Save(); }

        public void Stop() { State = ObjectState.Stopped; manager.Save(); }
    }

    public class ApplicationPool
    {
        private readonly ServerManager manager;

        internal ApplicationPool(ServerManager manager, string name, ObjectState state)
        {
            this.manager = manager;
            Name = name;
            State = state;
        }

        public string Name { get; private set; }

        public ObjectState State { get; private set; }

        public void Start() { State = ObjectState.Started; manager.Save(); }
    }
}
