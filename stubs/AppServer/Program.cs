// Stand-in for the application server: hosts the service IKSoParamWCF, with its contract taken from
// src/ServiceReference, at net.tcp://localhost:PORT/KSoParamWCF, for the users given at the start.
// No database stands behind it: the providers' rows live in memory while it runs.
// Start: mono AppServer.exe PORT USER=PASSWORD...
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using KSoParamBD.ServiceReference;

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            foreach (string pair in args.Skip(1))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                KSoParamWCF.Users[parts[0]] = parts[1];
            }
            var host = new ServiceHost(typeof(KSoParamWCF), new Uri("net.tcp://localhost:" + port));
            host.AddServiceEndpoint(typeof(IKSoParamWCF), new NetTcpBinding(SecurityMode.None), "KSoParamWCF");
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("AppServer listening at net.tcp://localhost:" + port + "/KSoParamWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// One object a client session: it holds the session's user and company. The providers' rows
    /// are shared by all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KSoParamWCF : IKSoParamWCF
    {
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        private string user;
        private string company = "";

        private void CheckLogin()
        {
            if (user == null)
            {
                throw new InvalidOperationException("La sesión no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private List<string> Rows(string providerName, bool create)
        {
            CheckLogin();
            List<string> rows;
            if (!Providers.TryGetValue(providerName, out rows))
            {
                if (!create)
                {
                    throw new InvalidOperationException("El proveedor " + providerName + " no existe");
                }
                rows = Providers[providerName] = new List<string>();
            }
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Providers)
            {
                Rows(ProviderName, true).AddRange(Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Providers)
            {
                List<string> rows = Rows(ProviderName, false);
                List<string> records = rows.Take(Count == -1 ? rows.Count : Count).ToList();
                RecsOut = records.Count;
                return string.Join("\n", records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
            {
                return string.Join(",", Providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
            {
                return Rows(ProviderName, false).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Providers)
            {
                return Rows(ProviderName, false).FirstOrDefault(r => r.StartsWith(Convert.ToString(Row)));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Providers)
            {
                Rows(ProviderName, true).Add(CommandText);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            string password;
            if (Users.TryGetValue(name, out password) && password == Convert.ToString(pDataIN[1]))
            {
                user = name;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o contraseña incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("\\", company, pStTipUsua, pStCodUsua, p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            if (string.IsNullOrWhiteSpace(Convert.ToString(pDataIN[0])))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Mono's dispatcher sends faults without RelatesTo, which the client never matches to its
    /// request; this handler builds the fault itself, with the exception's message.
    /// </summary>
    public class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
