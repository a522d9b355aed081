/*
 * Runs one Notes search from the command line and turns its outcome into the exit code. The
 * password is checked before any config is built. The config and the request then come from the
 * options with defaults, the pool is started with the config and one Search job wrapping
 * ExampleSearchWorker is queued. The main thread then waits on the worker's Completed event before
 * shutting the pool down.
 */
using System;
using System.IO;
using System.Threading;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;

namespace NotesSearchExample
{
    /// <summary>
    /// Plays the adapter's part in one search: reads the options, checks the password, starts the
    /// pool, runs one Search job and prints its entries.
    /// </summary>
    public static class Program
    {
        private static readonly string[] s_keys = { "data", "password", "server", "database", "view", "filter", "uid", "attributes" };

        public static int Main(string[] a_args)
        {
            var options = new NotesCommandLineParser(s_keys);
            options.Match(a_args);
            // An option that was not given reads as null, which the ?? defaults and null checks
            // below rely on.
            Func<string, string> option = a_key => options[a_key]?.Value;

            if (option("data") != null)
                Environment.SetEnvironmentVariable("NOTES_DATA_FILE", Path.GetFullPath(option("data")));
            string password = option("password");
            try
            {
                VDNotesAdminConfigHelper.CheckPassword(password);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                // A rejected password ends the run with exit code 1 before the pool is started.
                return 1;
            }

            var config = new NotesDBConfig
            {
                Password = password,
                Servername = option("server") ?? VDNotesAdminConfigHelper.GetDefaultServername(password),
                DatabaseFilename = option("database") ?? "names.nsf",
                UseView = option("view") != null,
                Viewname = option("view"),
                UseFilter = option("filter") != null,
                Filter = option("filter"),
            };
            // The adapter's DN for all documents (one level), uid=<UNID> below it for one (base).
            string uid = option("uid");
            // For example, a uid of ABC gives the base uid=ABC,ou=Notes,o=Example with scope 0.
            var request = new RfcSearchRequest(
                new RfcLdapDN(uid == null ? ExampleAdapter.AdapterDN : "uid=" + uid + "," + ExampleAdapter.AdapterDN),
                uid == null ? 1 : 0,
                option("attributes")?.Split(',') ?? new string[0]);

            var pool = new NotesThreadpoolController(0, 1, 0, null);
            pool.Startup(config, "example");
            var worker = new ExampleSearchWorker(config);
            var job = new NotesSearchJob(NotesJobType.Search, worker, worker.ExecuteSearch, request);
            pool.AddJob(job);
            // The wait is on the worker's event, not the job, so a job that never reaches
            // CompleteOperation shows only as this timeout.
            bool completed = worker.Completed.WaitOne(TimeSpan.FromSeconds(60));
            if (!completed)
                Console.Error.WriteLine("The search did not complete within 60 s.");
            if (job.LastException != null)
                Console.Error.WriteLine(job.LastException.Message);
            pool.Shutdown();
            // Returns 0 only when the event was set in time and the job recorded no exception.
            return completed && job.LastException == null ? 0 : 1;
        }
    }
}
