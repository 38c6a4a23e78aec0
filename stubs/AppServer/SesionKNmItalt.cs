// Stand-in for the application server: what it answers to one session (one connection). The
// providers' data, the logins, the updated programs and the company belong to the server.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmItaltBD.ServiceReference;

namespace AppServer
{
    public class SesionKNmItalt : IKNmItaltWCF
    {
        private readonly ServidorAplicaciones servidor;
        private bool abierta;

        public SesionKNmItalt(ServidorAplicaciones servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a session that has logged in.
        /// </summary>
        private void Abierta()
        {
            if (!abierta)
                throw new FaultException("La sesión no está abierta, ingrese primero");
        }

        /// <summary>
        /// True when the array is missing or empty, or its first item is null or empty.
        /// </summary>
        private static bool PrimeroVacio(object[] datos)
        {
            return datos == null || datos.Length == 0 || string.IsNullOrEmpty(Convert.ToString(datos[0]));
        }

        private object DatosDe(string ProviderName)
        {
            object datos;
            servidor.Datos.TryGetValue(ProviderName, out datos);
            return datos;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (PrimeroVacio(pDataIN))
            {
                pStError = "Usuario no válido";
                return 1;
            }
            abierta = true;
            Interlocked.Increment(ref servidor.Logins);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Abierta();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Abierta();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Abierta();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Abierta();
            servidor.ProgramasActualizados.Enqueue(pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Abierta();
            servidor.Empresa = pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Abierta();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join(" ", p, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Abierta();
            pDataOUT = null;
            if (PrimeroVacio(pDataIN))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Abierta();
            servidor.Datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Abierta();
            RecsOut = Params.Length;
            return new object[] { DatosDe(ProviderName), CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Abierta();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Abierta();
            return string.Join(",", servidor.Datos.Where(d => d.Value != null).Select(d => d.Key).OrderBy(n => n));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Abierta();
            return DatosDe(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Abierta();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Abierta();
            Params = CommandText;
        }
    }
}
