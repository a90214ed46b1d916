using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalteZo.Service.Method.Tests
{
    /// <summary>
    /// The ASP.NET host's part: an application over the folder Site beside the test assemblies, in which a job runs inside one request
    /// </summary>
    public class Site : MarshalByRefObject
    {
        /// <summary>
        /// The site folder; its Exception.Log is the library's exception log
        /// </summary>
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Site");

        private static readonly Lazy<Site> Host = new Lazy<Site>(() =>
        {
            Directory.CreateDirectory(Path.Combine(Folder, "bin"));
            foreach (string Pattern in new[] { "*.dll", "*.exe" })
                foreach (string File in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, Pattern))
                    System.IO.File.Copy(File, Path.Combine(Folder, "bin", Path.GetFileName(File)), true);
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", Folder);
        });

        /// <summary>
        /// Runs Job inside a request from RemoteAddress, which came through a proxy when Via is given;
        /// Job crosses into the site's domain, so it captures no local
        /// </summary>
        public static T Run<T>(Func<T> Job, string Via = null, string ForwardedFor = null, string RemoteAddress = "127.0.0.1")
        {
            return (T)Host.Value.Request(Job, Via, ForwardedFor, RemoteAddress);
        }

        /// <summary>
        /// Runs Job inside a request and returns what it appended to Exception.Log
        /// </summary>
        public static string Logged(Action Job)
        {
            string Log = Path.Combine(Folder, "Exception.Log");
            long Before = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            Host.Value.Request(Job, null, null, "127.0.0.1");
            if (!File.Exists(Log)) return string.Empty;
            using (StreamReader Reader = new StreamReader(Log))
            {
                Reader.BaseStream.Seek(Before, SeekOrigin.Begin);
                return Reader.ReadToEnd();
            }
        }

        /// <summary>
        /// In the site's domain: sets HttpContext.Current for one request and runs Job in it
        /// </summary>
        public object Request(Delegate Job, string Via, string ForwardedFor, string RemoteAddress)
        {
            HttpContext.Current = new HttpContext(new ProxiedRequest(Via, ForwardedFor, RemoteAddress));
            try
            {
                return Job.DynamicInvoke();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private class ProxiedRequest : SimpleWorkerRequest
        {
            private readonly string Via;
            private readonly string ForwardedFor;
            private readonly string RemoteAddress;

            public ProxiedRequest(string Via, string ForwardedFor, string RemoteAddress) : base("Default.aspx", string.Empty, TextWriter.Null)
            {
                this.Via = Via;
                this.ForwardedFor = ForwardedFor;
                this.RemoteAddress = RemoteAddress;
            }

            public override string GetRemoteAddress()
            {
                return RemoteAddress;
            }

            public override string GetKnownRequestHeader(int Index)
            {
                return Index == HeaderVia ? Via : base.GetKnownRequestHeader(Index);
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                return ForwardedFor == null ? null : new[] { new[] { "X-Forwarded-For", ForwardedFor } };
            }
        }
    }
}
