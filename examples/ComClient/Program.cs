// Does the front end's part: creates KSoParam and calls it as the desktop client does.
// Usage: ComClient ADDRESS SERVICE USER PASSWORD PROVIDER [ROW...]
namespace ComClient
{
    using System;
    using System.Linq;
    using KSoParamBD;

    public static class Program
    {
        public static int Main(string[] args)
        {
            var param = new KSoParam();
            param.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A nonzero result means the login failed, with the reason in error; the process then
            // exits with 1 and makes no other call.
            if (param.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            object ownerData = null;
            // Arguments after the provider are rows, joined by newlines into one delta, so ROW
            // arguments 1;Ana and 2;Luis go out as one string with a newline between them.
            if (args.Length > 5)
            {
                int errorCount;
                param.AS_ApplyUpdates(args[4], string.Join("\n", args.Skip(5)), -1, out errorCount, ref ownerData);
            }
            Console.WriteLine("Fecha del servidor: " + param.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + param.AS_GetProviderNames());
            object parameters = DBNull.Value;
            int recsOut;
            // A count of -1 asks for every row of the provider, and recsOut gets how many came
            // back.
            object records = param.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("Registros de " + args[4] + " (RecsOut " + recsOut + "):");
            Console.WriteLine(records);
            param.Dispose();
            return 0;
        }
    }
}
