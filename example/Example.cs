/*
 * Command-line client that points a KNmConva at the app server given by the first two arguments
 * and logs in with the next two. It then prints the login result and the server date, and runs an
 * optional fifth argument as SQL, printing each returned row.
 */
using KNmConvaBD;
using System;

namespace Example
{
    /// <summary>
    /// Plays the COM client: mono Example.exe HOST PORT USER PASSWORD [SQL]
    /// </summary>
    public static class Example
    {
        public static void Main(string[] args)
        {
            using (KNmConva vConva = new KNmConva())
            {
                vConva.Set_Appserver(args[0], args[1]);

                object vSalida;
                string vError;
                // A nonzero result means the login failed and vError holds the reason, so vSalida
                // is read only after a zero result.
                int vRetorno = vConva.ProgramLogin(new object[] { args[2], args[3] }, out vSalida, out vError);
                if (vRetorno != 0)
                {
                    Console.WriteLine("Login failed: " + vError);
                    return;
                }
                Console.WriteLine("Logged in: " + string.Join(", ", (object[])vSalida));
                Console.WriteLine("Server date: " + vConva.BuscarFechaServidor());

                if (args.Length > 4)
                {
                    if (vConva.EjecutarSQL(new object[] { args[4] }, out vSalida, out vError) != 0)
                        Console.WriteLine("SQL error: " + vError);
                    else
                        foreach (object[] vFila in (object[])vSalida)
                            Console.WriteLine(string.Join(" | ", vFila));
                }
            }
        }
    }
}
