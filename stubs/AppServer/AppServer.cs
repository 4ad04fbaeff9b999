// Stand-in for the real application server, which is not rebuilt here. It hosts IKNmPahexWCF at
// net.tcp://localhost:<port>/IKNmPahexWCF so that KNmPahexBD can run; every answer is built from
// the call's own input, and each session keeps its own login, company and exits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPahexBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmPahexWCF
    {
        private string usuario;
        private string empresa = "";
        private readonly List<string> salidas = new List<string>();

        /// <summary>
        /// Usage: AppServer.exe port provider... Runs until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + args[0] + "/IKNmPahexWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on the port, serving the given provider names.
        /// </summary>
        public static ServiceHost Abrir(int puerto, params string[] proveedores)
        {
            Anfitrion host = new Anfitrion(proveedores);
            host.AddServiceEndpoint(typeof(IKNmPahexWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmPahexWCF");
            host.Open();
            return host;
        }

        private class Anfitrion : ServiceHost
        {
            public readonly string[] Proveedores;

            public Anfitrion(string[] proveedores) : base(typeof(Servidor))
            {
                Proveedores = proveedores;
            }
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("No hay un inicio de sesión en esta sesión");
        }

        private string Proveedor(string nombre)
        {
            Sesion();
            if (!((Anfitrion)OperationContext.Current.Host).Proveedores.Contains(nombre))
                throw new FaultException("Proveedor desconocido: " + nombre);
            return nombre;
        }

        /// <summary>
        /// Joins the provider name and each input with "|", array items with ",".
        /// </summary>
        private static string Unir(params object[] partes)
        {
            return string.Join("|", partes.Select(p => p is Array && !(p is string)
                ? string.Join(",", ((Array)p).Cast<object>()) : Convert.ToString(p)));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            string clave = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            pDataOUT = null;
            pStError = nombre == "" ? "Falta el usuario" : clave == "" ? "Falta la contraseña del usuario " + nombre : "";
            if (pStError != "")
                return 1;
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa, string.Join(",", salidas) }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Falta el código del programa");
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            string nueva = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            if (nueva == "")
                throw new FaultException("Falta la empresa");
            empresa = nueva;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = "Falta el texto SQL";
            if (Convert.ToString(pDataIN.ElementAtOrDefault(0)) == "")
                return 1;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", ((Anfitrion)OperationContext.Current.Host).Proveedores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Unir(Proveedor(ProviderName), Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Unir(Proveedor(ProviderName), OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Unir(Proveedor(ProviderName), Row, RequestType, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Unir(Proveedor(ProviderName), Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor(ProviderName);
            byte[] cambios = Delta as byte[];
            ErrorCount = cambios != null && cambios.Length > 0 ? 0 : 1;
            return ErrorCount == 0 ? null : "No hay cambios que aplicar en " + ProviderName;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Unir(Proveedor(ProviderName), CommandText, Params);
        }
    }
}
