/*
 * Counts processor cores by summing NumberOfCores over every Win32_Processor WMI instance. It
 * falls back to Environment.ProcessorCount when the query throws or the total is not positive.
 */
using System;
using System.Management;

namespace IndexCommons.Utils {
    public class ProcessorCores
    {
      

        static readonly string queryString = "Select * from " + "Win32_Processor";
       

        private static T GetPropertyValue<T>(object obj) where T:struct {

            
            // A null property becomes 0 instead of throwing. A non-null value must be boxed as
            // exactly T to unbox.
            T value = obj == null ? new T() : (T) obj;
            return value;
        }

        public static int GetNumberOfCores() {
            try {
                using (var query = new ManagementObjectSearcher(queryString)) {
                    var queryCollection = query.Get();
                    var coreCount = 0;
                    foreach (var item in queryCollection) {
                        coreCount += (int)GetPropertyValue<uint>(item["NumberOfCores"]);
                    }
                    // For example, two processors reporting 4 cores each give 8.
                    return coreCount <= 0 ? Environment.ProcessorCount : coreCount;
                }
            } catch (Exception) {
                return Environment.ProcessorCount; 
            }
        }
    }
}
