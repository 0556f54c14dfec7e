/*
 * Static Serial properties, one shared set for the whole program.
 */
namespace SystemTrayApp
{
    public class PortManager
    {
        public static Serial catSerial { get; set; }
        public static Serial CIDSerial { get; set; }
        public static Serial SRPSerial { get; set; }
    }
}
