using System;
using KNmPahexBD;
using Midas;

namespace Example
{
    /// <summary>
    /// A client's part: Example.exe host port user password logs in to the application server
    /// and, when the login is accepted, makes a few calls and prints each answer.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmPahex servidor = new KNmPahex())
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(datos) + " " + error);
                if (resultado != 0)
                    return;
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                resultado = servidor.Generic(new object[] { "consulta", "1" }, out datos);
                Console.WriteLine("Generic: " + resultado + " " + Texto(datos));
                Console.WriteLine("AS_GetProviderNames: " + ((IAppServer)servidor).AS_GetProviderNames());
            }
        }

        private static string Texto(object datos)
        {
            return datos is object[] ? string.Join(",", (object[])datos) : Convert.ToString(datos);
        }
    }
}
