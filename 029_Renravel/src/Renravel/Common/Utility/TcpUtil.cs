/*
 * Finds TCP ports for local use, either by letting the OS assign one or by random probing against
 * the machine's active connections and listeners.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility
{
	public static class TcpUtil
	{
		private static readonly Random RandomGenerator;

		static TcpUtil()
		{
			RandomGenerator = new Random();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32 FindNextFreeTcpPort()
		{
			// Port 0 makes the OS pick a free loopback port, and stopping the listener releases it
			// again before it is returned.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Int32 port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			return port;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsPortFree(Int32 port)
		{
			IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

			foreach (TcpConnectionInformation portConnection in ipGlobalProperties.GetActiveTcpConnections())
			{
				if (portConnection.LocalEndPoint.Port == port)
				{
					return false;
				}
			}

			foreach (IPEndPoint listenerEndPoint in ipGlobalProperties.GetActiveTcpListeners())
			{
				if (listenerEndPoint.Port == port)
				{
					return false;
				}
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32 FindRandomAvailablePort()
		{
			Int32 port;

			do
			{
				// The upper bound of Next is exclusive, so candidates run from 10000 to 49150
				// until IsPortFree reports one unused.
				port = RandomGenerator.Next(10_000, 49_151);
			} while (!IsPortFree(port));

			return port;
		}
	}
}
