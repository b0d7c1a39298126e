/*
 * Creates COM objects from a ProgID through an ActiveX helper, optionally assigning a context to
 * their Us property. It also picks a usable TCP port from a candidate list. A port is rejected if
 * it appears among active TCP connections or listeners, and, unless skipped, it must pass a
 * loopback listen-and-connect probe. Each failure is logged and kept per port, and slow probes
 * raise a saved settings counter that later instances read to decide whether to skip probing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Pelbenor.Platform.Properties;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
    public static class COMFactory
    {
        public static object CreateObject(string progId)
        {
            return CreateFromProgId(progId, false);
        }

        public static object CreateObjectAndSetUs(string progId)
        {
            return CreateFromProgId(progId, true);
        }

        /// <summary>
        /// Both public entry points funnel here. The helper fills componentServices by ref, and a
        /// null result raises an exception naming the ProgID. The Us assignment is dynamic, so a
        /// missing member surfaces only at run time.
        /// </summary>
        static object CreateFromProgId(string progId, bool setUs)
        {
            object componentServices = null;
            var activex = new AdoWrapper.ActivexHelper();

            activex.CreateObject(progId, ref componentServices);
            dynamic instance = componentServices;

            if (instance == null)
            {
                throw new Exception("Failed to create instance of " + progId);
            }
            if (setUs)
            {
                instance.Us = Pelbenor.BizFactory.PelbenorContextSingleton.Get().GetV3Context();
            }
            return instance;
        }
    }

    /// <summary>
    /// Purpose of NetWorkPortHelper class should be used to find available port for a given service.
    /// </summary>
    internal class NetworkPortHelper
    {
        bool _skipTestConnect;
        /// <summary>
        /// Holds the failure for each port across calls. Entries are overwritten but never removed,
        /// so GetPortException can return an error recorded by an earlier call.
        /// </summary>
        Dictionary<int, Exception> _portResults = new Dictionary<int, Exception>();

        public NetworkPortHelper()
        {
            // Read once per instance. With more than three recorded slow probes, ports are judged
            // only by the connection and listener tables.
            _skipTestConnect = Settings.Default.LongRunningTestsCount > 3;
        }

        public Exception GetPortException(int port)
        {
            Exception ex;
            if (_portResults.TryGetValue(port, out ex))
            {
                return ex;
            }
            return null;
        }

        /// <summary>
        /// Returns the first port, in list order, that passes every check. Example: for [8080,
        /// 8081] with 8080 already listened to, 8080's error is stored and 8081 is returned. If
        /// every port fails, it either throws the last stored error or returns the first port
        /// anyway.
        /// </summary>
        public int GetFirstAvaliable(List<int> portList, bool exceptionIfNonFound)
        {
            if (portList == null || portList.Count == 0)
                throw new ArgumentException("Can not find avaliable ports. No ports given. List is null or empty");

            var props = IPGlobalProperties.GetIPGlobalProperties();
            var connections = props.GetActiveTcpConnections();
            var endpoints = props.GetActiveTcpListeners();

            foreach (var port in portList)
            {
                try
                {
                    if (connections.Any(c => c.LocalEndPoint.Port == port))
                    {
                        throw new Exception(string.Format("Port {0} is already in use by other connection", port));
                    }

                    if (endpoints.Any(c => c.Port == port))
                    {
                        throw new Exception(string.Format("Port {0} is already listened to", port));
                    }

                    if (!_skipTestConnect)
                        TestListenAndConnect(port);

                    return port;
                }
                catch (Exception e)
                {
                    Common.HelpLib.PELBENORHelper.LogException(new StackFrame(), e);
                    _portResults[port] = e;
                }
            }

            if (exceptionIfNonFound)
            {
                if (_portResults.Count == 0)
                    throw new Exception("No avaliable port was found. No errormessage was specified");

                throw _portResults.Last().Value;
            }
            return portList.First();
        }


        void TestListen(int portNumber)
        {
            try
            {
                var portListener = new TcpListener(IPAddress.Loopback, portNumber);
                portListener.Start();
                portListener.Stop();
            }
            catch (SocketException socketException)
            {
                throw new Exception(
                    $"Kunne ikke starte lytting til port {portNumber}. {socketException.GetBaseException().Message}");
            }
        }

        /// <summary>
        /// Binds a loopback listener and connects a client to it. A SocketException from either
        /// step is logged and rethrown as a plain Exception that names the port. Stopping the
        /// listener and timing run in finally, so slow failures are counted too.
        /// </summary>
        void TestListenAndConnect(int portNumber)
        {
            TcpListener portListener = null;
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                portListener = new TcpListener(IPAddress.Loopback, portNumber);
                portListener.Start();

                using (var socket = new TcpClient())
                {
                    socket.Connect(IPAddress.Loopback, portNumber);
                }
            }
            catch (SocketException ex)
            {
                PELBENORHelper.LogException(ex);

                // throw exception with improved description
                throw new Exception(
                        $"Kunne ikke koble til med port {portNumber}. {ex.GetBaseException().Message}");
            }
            finally
            {
                if (portListener != null)
                    portListener.Stop();

                sw.Stop();

                // if we spent more than 1/2 second - increase counter 
                if (sw.ElapsedMilliseconds > 500)
                {
                    // Saving persists the count across runs, where the constructor's
                    // greater-than-three check reads it.
                    Settings.Default.LongRunningTestsCount += 1;
                    Settings.Default.Save();
                }
            }
        }
    }
}
