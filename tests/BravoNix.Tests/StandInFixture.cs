/*
 * Starts a DeviceStandIn under a unique temp path and opens an MTKSerialPort with a full-detail
 * log on each simulated module's PortPath. It then passes all the ports together to InitDutPorts
 * with "auto". Dispose closes the ports first and then stops the DeviceStandIn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BravoNix.Stubs;

namespace BravoNix.Tests
{
    /// <summary>
    /// Stand-in modules from stubs/DeviceStandIn on ptys, each opened as the program opens a DUT
    /// port.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public readonly DeviceStandIn StandIn;
        public readonly List<MTKSerialPort> Ports = new List<MTKSerialPort>();
        public readonly LogManager Log = new LogManager { LogDetails = LogDetailLevel.LogEverything };

        public StandInFixture()
        {
            // A random file name gives each fixture instance its own path.
            StandIn = new DeviceStandIn(Path.Combine(Path.GetTempPath(), "standin-" + Path.GetRandomFileName()), 2);
            StandIn.Start();
            foreach (SimulatedModule module in StandIn.Modules)
            {
                MTKSerialPort port = new MTKSerialPort(Log) { PortName = module.PortPath };
                port.OpenIt();
                Ports.Add(port);
            }
            // This needs every port to be open first, so it runs after the loop.
            MTKBCMHelper.InitDutPorts(Ports, "auto", Log);
        }

        public void Dispose()
        {
            // The ports are closed before Stop, so no port is still open when its module goes
            // away.
            foreach (MTKSerialPort port in Ports)
                port.CloseIt();
            StandIn.Stop();
        }
    }
}
