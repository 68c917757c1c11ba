// Does the desktop client's part: dotnet run --project example -- HOST PORT USER PASSWORD "SQL"
using System;
using KNmHdecoBD;

KNmHdeco componente = new KNmHdeco();
componente.Set_Appserver(args[0], args[1]);
// A transport failure also returns 0, with its text in error, which the caller has to check.
if (componente.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1 || !string.IsNullOrEmpty(error)) {
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + componente.BuscarFechaServidor());
if (componente.EjecutarSQL(new object[] { args[4] }, out object filas, out error) == 0) {
    foreach (object[] fila in (object[]) filas) {
        Console.WriteLine(string.Join(" | ", fila));
    }
} else {
    Console.WriteLine(error);
}
componente.Dispose();
return 0;
