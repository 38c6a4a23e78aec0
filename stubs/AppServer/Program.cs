// Stand-in for the application server: starts ServidorAplicaciones on 127.0.0.1 at the port given
// as the first argument and runs until stopped.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServidorAplicaciones servidor = new ServidorAplicaciones();
            servidor.Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://127.0.0.1:" + servidor.Puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
