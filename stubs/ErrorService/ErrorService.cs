// STAND-IN: the maker's error-logging web service (the IErrors contract of
// BrineRio.ErrorService) cannot be had here. This small self-hosted WCF service answers that
// contract on this machine only (127.0.0.1), keeps what is submitted and hands back a reference
// it made for each submission.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BrineRio.ErrorService;

namespace BrineRio.Stubs.ErrorService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ErrorService : IErrors
    {
        public class Submission
        {
            public string Reference;
            public string APIName;
            public Guid APIKey;
            public Error Error;
            public HttpInfo HttpInfo;
        }

        private readonly List<Submission> submissions = new List<Submission>();

        public IList<Submission> Submissions
        {
            get { lock (submissions) return submissions.ToArray(); }
        }

        public string SubmitHttpError(string APIName, Guid APIKey, Error ex, HttpInfo data)
        {
            var submission = new Submission { Reference = Guid.NewGuid().ToString("N"), APIName = APIName, APIKey = APIKey, Error = ex, HttpInfo = data };
            lock (submissions)
                submissions.Add(submission);
            return submission.Reference;
        }

        public IAsyncResult BeginSubmitHttpError(string APIName, Guid APIKey, Error ex, HttpInfo data, AsyncCallback callback, object asyncState)
        {
            var task = Task.Factory.StartNew(state => SubmitHttpError(APIName, APIKey, ex, data), asyncState);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public string EndSubmitHttpError(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        /// <summary>
        /// Hosts the service at http://127.0.0.1:{port}/errors with a basic HTTP binding.
        /// </summary>
        public static ServiceHost Host(ErrorService service, int port)
        {
            var host = new ServiceHost(service, new Uri("http://127.0.0.1:" + port + "/errors"));
            host.AddServiceEndpoint(typeof(IErrors), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        /// <summary>
        /// The port comes from the first argument, else the "port" app setting, else 8089.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"] ?? "8089");
            var service = new ErrorService();
            using (var host = Host(service, port))
            {
                Console.WriteLine("Error service listening on " + host.BaseAddresses[0] + " - press Enter to stop.");
                // With no console input (stdin closed), ReadLine returns null at once: keep
                // running until the process is ended.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
