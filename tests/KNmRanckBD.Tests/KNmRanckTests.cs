/*
 * Drives KNmRanck against a KNmRanckServer host that ServidorFixture opens once on port 8531 and
 * every test shares. Each test connects with Set_Appserver and usually logs in as ana. It then
 * checks that results, out values and ref values come back as the server produces them, and that
 * server faults surface as COMException carrying the fault text. The host is also closed and
 * reopened mid-session to check that later calls still work. The server keeps its provider store
 * in a static field, so each test uses its own provider name to keep records apart.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRanckBD;
using KNmRanckServer;
using Xunit;

namespace KNmRanckBD.Tests
{
    /// <summary>
    /// Opens the stand-in server once for all the tests, on a loopback port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// ConHostCerrado reopens on this same port, so the address that open clients hold stays
        /// valid.
        /// </summary>
        public const int Puerto = 8531;
        public ServiceHost Host = Programa.AbrirHost(Puerto);

        /// <summary>
        /// Closes the host and runs the action, then opens the host again.
        /// </summary>
        public void ConHostCerrado(Action accion)
        {
            Host.Close();
            try
            {
                accion();
            }
            finally
            {
                // The host is reopened in finally, so an assert that fails inside the action does
                // not leave it closed for the tests that follow.
                Host = Programa.AbrirHost(Puerto);
            }
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Every job of KNmRanck, driven as a client program does: Set_Appserver, then its members.
    /// </summary>
    public class KNmRanckTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;

        /// <summary>
        /// Waits before each test until the stand-in has closed the last test's session: Mono's
        /// net.tcp listener can lose a connection that arrives while it is closing another one.
        /// </summary>
        public KNmRanckTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
            Thread.Sleep(250);
        }

        #region Apoyo

        static KNmRanck Conectar()
        {
            KNmRanck k = new KNmRanck();
            k.Set_Appserver("localhost:" + ServidorFixture.Puerto, "KNmRanck");
            return k;
        }

        static KNmRanck Iniciado()
        {
            KNmRanck k = Conectar();
            object datos;
            string error;
            // Logging in is needed because the server refuses every other call in a session that
            // has no user.
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return k;
        }

        static void Aplicar(KNmRanck k, string proveedor, byte[] paquete)
        {
            int errores;
            object owner = null;
            // The server returns null here, and the test expects the client to hand back
            // DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates(proveedor, paquete, 0, out errores, ref owner));
        }

        static object Leer(KNmRanck k, string proveedor, out int recs)
        {
            object parametros = DBNull.Value;
            object owner = null;
            // A Count of -1 makes the server return every record of the provider.
            object result = k.AS_GetRecords(proveedor, -1, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            return result;
        }

        #endregion

        [Fact]
        public void Conectar_LlamadaAntesDeSetAppserverEsCOMException()
        {
            Assert.Throws<COMException>(() => new KNmRanck().BuscarFechaServidor());
            // A correctly set up instance must still log in after the failed one.
            Iniciado().Dispose();
        }

        [Fact]
        public void ProgramLogin_DevuelveResultadoDelServidor()
        {
            object datos;
            string error;
            using (KNmRanck k = Conectar())
            {
                Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, (object[])datos);

                // An empty password makes the server return 1 together with its error text.
                Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Equal("Usuario o clave no validos", error);

                servidor.ConHostCerrado(() =>
                {
                    // With the host closed, the test expects no exception: the result is 0, datos
                    // is 0 and error is not empty.
                    Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                    Assert.Equal(0, datos);
                    Assert.False(string.IsNullOrEmpty(error));
                });
            }
        }

        [Fact]
        public void LeerProveedor_ReenviaYAjustaParametros()
        {
            using (KNmRanck k = Iniciado())
            {
                int recs;
                COMException fallo = Assert.Throws<COMException>(() => Leer(k, "Lectura", out recs));
                Assert.Equal("Proveedor desconocido: Lectura", fallo.Message);

                Aplicar(k, "Lectura", new byte[] { 1, 2 });
                Aplicar(k, "Lectura", new byte[] { 3 });
                // Packets {1,2} and {3} come back concatenated as {1,2,3}, and RecsOut counts 2
                // packets.
                Assert.Equal(new byte[] { 1, 2, 3 }, Leer(k, "Lectura", out recs));
                Assert.Equal(2, recs);

                object parametros = new object[] { "x" };
                object owner = null;
                // A Count of 1 takes only the first packet, {1,2}, and Params comes back as ""
                // even though it went in as an array.
                Assert.Equal(new byte[] { 1, 2 }, k.AS_GetRecords("Lectura", 1, out recs, 0, "", ref parametros, ref owner));
                Assert.Equal("", parametros);

                Assert.Contains("Lectura", ((string)k.AS_GetProviderNames()).Split(','));
                // The server answers AS_GetParams with the provider's record count, which is 2
                // here.
                Assert.Equal(2, k.AS_GetParams("Lectura", ref owner));
                Assert.Equal(new byte[] { 9 }, k.AS_RowRequest("Lectura", new byte[] { 9 }, 0, ref owner));
                // DBNull.Value as Data is expected to reach the server as a one-element array, so
                // the count is 1.
                Assert.Equal(1, k.AS_DataRequest("Lectura", DBNull.Value));
                Assert.Equal(3, k.AS_DataRequest("Lectura", new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EscribirProveedor_AplicaYEjecuta()
        {
            using (KNmRanck k = Iniciado())
            {
                Aplicar(k, "Escritura", new byte[] { 5 });
                object parametros = "";
                object owner = null;
                // A non-empty command makes the server clear the provider's records, so the read
                // below finds 0.
                k.AS_Execute("Escritura", "DELETE", ref parametros, ref owner);
                int recs;
                Assert.Equal(new byte[0], Leer(k, "Escritura", out recs));
                Assert.Equal(0, recs);
            }
        }

        [Fact]
        public void Generic_EnviaDBNullComoUnElemento()
        {
            using (KNmRanck k = Iniciado())
            {
                object datos;
                // DBNull.Value is expected to be sent as one element and echoed back as "".
                Assert.Equal(1, k.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, (object[])datos);
                Assert.Equal(2, k.Generic(new object[] { "Select", 4 }, out datos));
                Assert.Equal(new object[] { "Select", 4 }, (object[])datos);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveFechaDelServidor()
        {
            using (KNmRanck k = Iniciado())
            {
                // A one-minute window tolerates the time between the server's clock read and the
                // test's own.
                Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_ReenvianLaEntrada()
        {
            using (KNmRanck k = Iniciado())
            {
                k.ActualizarSalidas("P01");
                // For an empty code, the server's fault text is expected as the exception message.
                Assert.Equal("ActualizarSalidas: entrada vacia", Assert.Throws<COMException>(() => k.ActualizarSalidas("")).Message);
                k.AsignaEmpresa(new object[] { "P01" });
                Assert.Equal("AsignaEmpresa: entrada vacia", Assert.Throws<COMException>(() => k.AsignaEmpresa(new object[0])).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLosPaths()
        {
            using (KNmRanck k = Iniciado())
            {
                object datos;
                k.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "x", "A", "ana", out datos);
                // The server joins each program with the parameters, user type and user code using
                // "|".
                Assert.Equal(new object[] { "P01|x|A|ana", "P02|x|A|ana" }, (object[])datos);
            }
        }

        [Fact]
        public void GenerarRMT_DevuelveResultadoDelServidor()
        {
            using (KNmRanck k = Iniciado())
            {
                Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultadoDatosYError()
        {
            using (KNmRanck k = Iniciado())
            {
                object datos;
                string error;
                Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);
                // An empty statement makes the server return 1 with the text Sentencia vacia.
                Assert.Equal(1, k.EjecutarSQL(new object[] { "" }, out datos, out error));
                Assert.Equal("Sentencia vacia", error);
            }
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuTexto()
        {
            using (KNmRanck k = Conectar())
            {
                // Without a login, the server's first check throws, and its text becomes the
                // COMException message.
                Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void Reconectar_ReconstruyeCanalYRepiteLogin()
        {
            using (KNmRanck k = Iniciado())
            {
                Aplicar(k, "Reconexion", new byte[] { 8 });
                // Closing the host ends the session, yet the read must succeed, which needs a new
                // logged-in session. Packet 8 is still there because the server's store is static.
                servidor.ConHostCerrado(() => { });
                int recs;
                Assert.Equal(new byte[] { 8 }, Leer(k, "Reconexion", out recs));

                // A second cycle checks that reconnecting works more than once.
                servidor.ConHostCerrado(() => { });
                object datos;
                string error;
                Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 2" }, (object[])datos);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmRanck k = Iniciado();
            k.Dispose();
            // After Dispose, any call is expected to fail as COMException.
            Assert.Throws<COMException>(() => k.BuscarFechaServidor());
        }
    }
}
