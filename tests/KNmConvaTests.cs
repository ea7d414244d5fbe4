using KNmConvaBD;
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace KNmConvaBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in app server on a free port and drives KNmConva as a COM client does.
    /// </summary>
    public class KNmConvaTests : IDisposable
    {
        readonly int g_puerto;
        ServiceHost g_host;
        readonly KNmConva g_conva = new KNmConva();

        public KNmConvaTests()
        {
            TcpListener vLibre = new TcpListener(IPAddress.Loopback, 0);
            vLibre.Start();
            g_puerto = ((IPEndPoint)vLibre.LocalEndpoint).Port;
            vLibre.Stop();
            g_host = KNmConvaWCF.KNmConvaWCF.Abrir(g_puerto);
            g_conva.Set_Appserver("localhost", g_puerto.ToString());
        }

        public void Dispose()
        {
            g_conva.Dispose();
            g_host.Close();
        }

        int Login(string pUsuario, string pClave, out object pSalida, out string pError)
        {
            return g_conva.ProgramLogin(new object[] { pUsuario, pClave }, out pSalida, out pError);
        }

        [Fact]
        public void ProgramLogin_ReturnsUser_OrReasonWhenPasswordEmpty()
        {
            object vSalida;
            string vError;
            Assert.Equal(1, Login("ana", "", out vSalida, out vError));
            Assert.Contains("password", vError);

            Assert.Equal(0, Login("ana", "secreto", out vSalida, out vError));
            Assert.Equal("ana", ((object[])vSalida)[0]);
        }
    }
}
