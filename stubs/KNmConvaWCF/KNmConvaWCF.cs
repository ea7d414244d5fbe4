// Stand-in for the app server's WCF service IKNmConvaWCF, which is not available here. It serves the
// contract at net.tcp://localhost:PORT/IKNmConvaWCF over one SQLite database kept in memory for the
// life of the process, one service instance per session.
using KNmConvaBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KNmConvaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmConvaWCF : IKNmConvaWCF
    {
        static readonly SqliteConnection g_conexion = Conectar();

        string g_usuario;
        string g_empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmConvaWCF listening at net.tcp://localhost:" + args[0] + "/IKNmConvaWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at net.tcp://localhost:pPuerto/IKNmConvaWCF; closing it ends its sessions.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost vHost = new ServiceHost(typeof(KNmConvaWCF));
            vHost.AddServiceEndpoint(typeof(IKNmConvaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/IKNmConvaWCF");
            vHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            vHost.Open();
            return vHost;
        }

        static SqliteConnection Conectar()
        {
            SqliteConnection vConexion = new SqliteConnection("Data Source=:memory:");
            vConexion.Open();
            return vConexion;
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a logged-in session.
        /// </summary>
        void ValidarSesion()
        {
            if (g_usuario == null)
                throw new FaultException("Session not logged in: call ProgramLogin first");
        }

        static SqliteCommand Comando(string pSql, IEnumerable<object> pValores)
        {
            SqliteCommand vComando = new SqliteCommand(pSql, g_conexion);
            if (pValores != null)
                foreach (object vValor in pValores)
                    vComando.Parameters.Add(new SqliteParameter { Value = vValor ?? DBNull.Value });
            return vComando;
        }

        static List<object[]> Filas(SqliteCommand pComando)
        {
            List<object[]> vFilas = new List<object[]>();
            using (IDataReader vLector = pComando.ExecuteReader())
                while (vLector.Read())
                {
                    object[] vFila = new object[vLector.FieldCount];
                    vLector.GetValues(vFila);
                    for (int i = 0; i < vFila.Length; i++)
                        if (vFila[i] is DBNull) vFila[i] = null;
                    vFilas.Add(vFila);
                }
            return vFilas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_usuario, OperationContext.Current.SessionId };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = null;
            pStError = "";
            lock (g_conexion)
                try
                {
                    pDataOUT = Filas(Comando((string)pDataIN[0], new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1))).ConvertAll(f => (object)f).ToArray();
                    return 0;
                }
                catch (SqliteException ex)
                {
                    pStError = ex.Message;
                    return 1;
                }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (g_conexion)
                try
                {
                    Comando(CommandText, Params as object[] ?? new object[] { Params }).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            DataTable vTabla = new DataTable(ProviderName);
            lock (g_conexion)
                using (IDataReader vLector = Comando(CommandText != "" ? CommandText : "select * from \"" + ProviderName + "\"", Params).ExecuteReader())
                    vTabla.Load(vLector);
            while (Count >= 0 && vTabla.Rows.Count > Count)
                vTabla.Rows.RemoveAt(vTabla.Rows.Count - 1);
            RecsOut = vTabla.Rows.Count;
            DataSet vDatos = new DataSet();
            vDatos.Tables.Add(vTabla);
            return vDatos.GetXml();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            DataSet vDatos = new DataSet();
            vDatos.ReadXml(new StringReader((string)Delta));
            List<string> vErrores = new List<string>();
            foreach (DataTable vTabla in vDatos.Tables)
            {
                List<string> vColumnas = new List<string>();
                foreach (DataColumn vColumna in vTabla.Columns)
                    vColumnas.Add("\"" + vColumna.ColumnName + "\"");
                string vSql = "insert into \"" + ProviderName + "\" (" + string.Join(",", vColumnas) +
                    ") values (" + string.Join(",", vColumnas.ConvertAll(c => "?")) + ")";
                foreach (DataRow vFila in vTabla.Rows)
                    lock (g_conexion)
                        try
                        {
                            Comando(vSql, vFila.ItemArray).ExecuteNonQuery();
                        }
                        catch (SqliteException ex)
                        {
                            vErrores.Add(ex.Message);
                        }
            }
            ErrorCount = vErrores.Count;
            return vErrores.Count == 0 ? null : string.Join(Environment.NewLine, vErrores);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            List<string> vNombres = new List<string>();
            lock (g_conexion)
                foreach (object[] vFila in Filas(Comando("select name from sqlite_master where type = 'table'", null)))
                    vNombres.Add((string)vFila[0]);
            return string.Join(",", vNombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            lock (g_conexion)
                if (Filas(Comando("select name from sqlite_master where type = 'table' and name = ?", new object[] { ProviderName })).Count == 0)
                    throw new FaultException("No table named " + ProviderName);
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            lock (g_conexion)
            {
                Comando("create table if not exists SALIDAS (USUARIO text, EMPRESA text, PROGRAMA text, FECHA datetime)", null).ExecuteNonQuery();
                Comando("insert into SALIDAS values (?, ?, ?, ?)", new object[] { g_usuario, g_empresa, pStCodProg, DateTime.Now }).ExecuteNonQuery();
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = pArrPrograma[i] + ".exe " + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }
    }
}
