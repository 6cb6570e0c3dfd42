// A COM caller's part, as a client does after creating ProgId KNmModdiBD.KNmModdi.
// Usage: Example.exe HOST PORT USER PASSWORD
using System;
using KNmModdiBD;

/// <summary>
/// The client implements IDisposable, and disposing it at the end of this block ends it; calls made
/// after Dispose throw COMException.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        using (KNmModdi moddi = new KNmModdi())
        {
            // Set_Appserver must come first, because a call on a client with no server set throws
            // COMException.
            moddi.Set_Appserver(args[0], args[1]);
            object salida, owner = null, parametros = DBNull.Value;
            string error;
            int n;
            Console.WriteLine("ProgramLogin: " + moddi.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) + " " + error);
            moddi.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, -1, out n, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + n + " errores");
            byte[] paquete = (byte[])moddi.AS_GetRecords("clientes", -1, out n, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + n + " registros, " + BitConverter.ToString(paquete));
            moddi.EjecutarSQL(new object[] { "select 1" }, out salida, out error);
            Console.WriteLine("EjecutarSQL: " + string.Join(" | ", (object[])salida));
            Console.WriteLine("BuscarFechaServidor: " + moddi.BuscarFechaServidor());
        }
    }
}
