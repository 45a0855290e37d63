namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The product that a family is built for: its part class and device type pick the way its
    /// connectors are made.
    /// </summary>
    public class CProductFamily
    {
        public int      partClassId;
        public string   deviceType;

        public CProductFamily(int partClassId, string deviceType)
        {
            this.partClassId    = partClassId;
            this.deviceType     = deviceType;
        }
    }

    /// <summary>
    /// Radiators (part classes 301 and 302): their connections are hydronic pipe connectors.
    /// </summary>
    public class CRadiatorFamily : CProductFamily
    {
        public CRadiatorFamily(int partClassId, string deviceType)
            : base(partClassId, deviceType)
        {
        }
    }

    /// <summary>
    /// The materials of a main model or sub-model.
    /// </summary>
    public class CQmdRfaMaterialSet
    {
    }
}
