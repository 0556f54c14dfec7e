/*
 * Declares enums for VAN values, device models, CAT interface types and hardware kinds;
 * WebSockServer matches CatInterface.Serial's name against the catInterface setting.
 */
namespace SystemTrayApp
{
    public enum VAN
    {
        KIS,
        KICC,
        SMARTRO
    }

    public enum DeviceName {
        TS132N,
        KIS7430,
        TS167,
        BIxolon,
        CTI130,
        KIS3410,
        SMTT263
    }
    public enum CatInterface {
        LAN,
        Serial
    }
    public enum HardwareList {
        CAT,
        CID,
        SRP350,
        SewooPrinter
    }
}
