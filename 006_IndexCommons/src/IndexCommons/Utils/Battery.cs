/*
 * Asks WMI for the BatteryStatus of every Win32_Battery and decides whether the machine runs on
 * mains power, reading the status codes listed in the table below.
 */
using System.Management;

namespace IndexCommons.Utils
{
    public class Battery
    {
        private static readonly string _managementScope = "root\\cimv2";
        /// <summary>
        /// Forward-only enumeration that returns immediately; the result set is walked exactly once
        /// below.
        /// </summary>
        private static readonly System.Management.EnumerationOptions _enumerationOptions = new System.Management.EnumerationOptions
        {
            ReturnImmediately = true,
            Rewindable = false,
            Timeout = ManagementOptions.InfiniteTimeout
        };
        private static readonly string queryString = "SELECT BatteryStatus FROM Win32_Battery";
        /// <summary>
        /// Unboxes a WMI property value and maps null to the type's default, so a battery with no
        /// status counts as 0.
        /// </summary>
        private static T GetPropertyValue<T>(object obj) where T : struct
        {
            return obj == null ? default(T) : (T)obj;
        }
        
        private static bool forcebattery = false;
        
        public static bool ComputerIsOnAC()
        {
            using (var searcher = new ManagementObjectSearcher(_managementScope, queryString, _enumerationOptions))
            {
                var batteryInfos = searcher.Get();

                List<int> allBatteryStatus = new List<int>();
                
                foreach (var batteryInfo in batteryInfos)
                {
                    var currentStatus = GetPropertyValue<UInt16>(batteryInfo["BatteryStatus"]);
                    allBatteryStatus.Add(currentStatus);                    
                }
                
                // Returns false only when at least one battery is reported and none shows 2, 6, 7
                // or 8: statuses [1] give false, [1, 6] give true, and a machine with no battery
                // gives true.
                if (allBatteryStatus.Any() &&
                    allBatteryStatus.Any(x => x == 2) == false &&
                    allBatteryStatus.Any(x => x == 6) == false &&
                    allBatteryStatus.Any(x => x == 7) == false &&
                    allBatteryStatus.Any(x => x == 8) == false)
                    return false;
                // Reached with AC power or no battery; the result is true only while forcebattery
                // is false.
                return true && forcebattery == false;
            }
        }
    }

    /*
    
    Battery Status 	Description
    1 	    The battery is discharging
    2 	    The system has access to AC power
    3 	    Fully charged
    4 	    Low
    5 	    Critical
    6 	    Charging
    7 	    Charging and High
    8 	    Charging and Low
    9 	    Charging and Critical
    10 	    Undefined
    11 	    Partially Charged
        
    */
}
