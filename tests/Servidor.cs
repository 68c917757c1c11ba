using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmHdecoBD.Tests {

    /// <summary>Starts the stand-in server with mono on a free loopback port and ends it afterwards.</summary>
    public class Servidor : IDisposable {

        public string Puerto { get; } = LibrePuerto();
        private Process proceso;

        public Servidor() {
            Iniciar();
        }

        public static string LibrePuerto() {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint) escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto.ToString();
        }

        private void Iniciar() {
            string raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KNmHdecoBD.slnx"))) {
                raiz = Path.GetDirectoryName(raiz);
            }
            string exe = Path.Combine(raiz, "stubs", "KNmHdecoServidor", "bin", "Debug", "net48", "KNmHdecoServidor.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            if (proceso.StandardOutput.ReadLine() == null) {
                throw new InvalidOperationException("El servidor no arrancó");
            }
        }

        /// <summary>Ends the server and starts a new one on the same port: every session is lost.</summary>
        public void Reiniciar() {
            Dispose();
            Iniciar();
        }

        public void Dispose() {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
