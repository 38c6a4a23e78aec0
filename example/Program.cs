/*
 * Runs one session against the application server at the host and port given in the first two
 * arguments. It logs in as the third argument and continues only when the login returns 0. It then
 * prints the server date, runs the fourth argument as SQL, stores one Empleados row, and reads it
 * back using that same text as the command.
 */
using System;
using System.Linq;

namespace KNmItaltBD.Example
{
    /// <summary>
    /// Does the COM client's part: example host port user statement.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmItalt cliente = new KNmItalt())
            {
                cliente.Set_Appserver(args[0], args[1]);

                object datos;
                string error;
                int codigo = cliente.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + codigo + " " + error);
                if (codigo != 0)
                    return;

                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

                codigo = cliente.EjecutarSQL(new object[] { args[3] }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + codigo + " " + Texto(datos) + " " + error);

                int errores, registros;
                object dueno = "", parametros = "";
                cliente.AS_ApplyUpdates("Empleados", new object[] { "ana", 30 }, 0, out errores, ref dueno);
                object leidos = cliente.AS_GetRecords("Empleados", -1, out registros, 0, args[3], ref parametros, ref dueno);
                Console.WriteLine("AS_GetRecords: " + Texto(leidos));
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            // Arrays print recursively in braces, so { "ana", { 1 } } gives "{ ana, { 1 } }"; a
            // null prints as an empty string.
            return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
        }
    }
}
