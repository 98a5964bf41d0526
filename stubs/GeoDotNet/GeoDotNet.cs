// Stand-in for the GeoDotNet WITSML library, which is not available here: only the classes and
// members that the back end calls, as plain public fields.

namespace GeoDotNet.WitsML_Xml
{
    public class CLog { }
    public class CMudlog { }
    public class CCapServer { }

    public class abstractMeasure
    {
        public double Value;
    }

    public class measuredDepthCoord : abstractMeasure { }

    public enum densityUom { gcm3, kgm3, lbmgal }

    public class densityMeasure : abstractMeasure
    {
        public densityUom uom;
    }

    public class cs_lithology
    {
        public string lithClass;
        public string grainType;
        public string dunhamClass;
        public string color;
        public string texture;
        public string hardness;
        public string sizeGrain;
        public string roundness;
        public string sorting;
        public string matrixCement;
        public string porosityVisible;
        public string permeability;
        public string description;
        public densityMeasure densShale;
    }

    public class obj_log
    {
        public string[] logData;
    }

    public class obj_logs
    {
        public obj_log[] log;
    }

    public class obj_mudLog { }

    public class obj_mudLogs
    {
        public obj_mudLog[] mudLog;
    }

    public class cs_geologyInterval
    {
        public measuredDepthCoord mdTop;
        public measuredDepthCoord mdBottom;
    }

    public class cs_mudLogParameter
    {
        public measuredDepthCoord mdTop;
    }
}

namespace GeoDotNet.WitsML_SoapClient
{
    public class CDotNetWitsMLServer { }
}
