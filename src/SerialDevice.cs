/*
 * Defines the 端口类型 enum, which names three kinds of port.
 */
using System.IO.Ports;
using System.Management;

using System.Windows.Interop;
using System.Windows.Threading;



namespace our_r_er1_make
{
    /// <summary>
    /// Values get the default ints 0, 1 and 2 in declared order, so reordering them changes any
    /// stored or compared number.
    /// </summary>
    public enum 端口类型{大USB正常,大USB下载,小USB}
}
