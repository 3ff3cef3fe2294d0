using System;
using System.IO;
using System.Reflection;
using Arc;

namespace Arc
{
    /// <summary>
    /// How the parameter files are managed; singlefilegestionale means one file for everybody.
    /// </summary>
    public enum TipoUtente
    {
        singlefilegestionale
    }
}

namespace paramM
{
    /// <summary>
    /// The program's parameter file, written as &lt;name&gt;value&lt;/name&gt; tags like arc.param.
    /// </summary>
    public class param
    {
        public dxfConfig dxfConfigOutput = new dxfConfig();

        /// <summary>
        /// Fills dxfConfigOutput from the tags named as its members; a missing tag, or a missing
        /// file, keeps the default.
        /// </summary>
        public param(string fileparametri)
        {
            if (!File.Exists(fileparametri))
            {
                return;
            }
            string paramdata = File.ReadAllText(fileparametri);
            foreach (FieldInfo campo in typeof(dxfConfig).GetFields())
            {
                int indexini = paramdata.IndexOf("<" + campo.Name + ">");
                int indexfin = paramdata.IndexOf("</" + campo.Name + ">");
                if (indexini != -1 && indexfin > indexini)
                {
                    indexini += campo.Name.Length + 2;
                    campo.SetValue(dxfConfigOutput, int.Parse(paramdata.Substring(indexini, indexfin - indexini).Trim()));
                }
            }
        }

        /// <summary>
        /// Returns the parameter file to use for the given kind of management.
        /// </summary>
        public static string fileparametrigestione(TipoUtente tipo, string fileparametri)
        {
            // singlefilegestionale: the one file given is used as it is.
            return fileparametri;
        }
    }

    /// <summary>
    /// Layer and colour of each element in the exported DXF, and how many layers it has.
    /// </summary>
    public class dxfConfig
    {
        public int numerolayer;
        public int CloneAreaLayer, CloneAreaColor;
        public int nettoLayer, nettoColor;
        public int TurnPointLayer, TurnPointColor;
        public int CurvepointLayer, CurvepointColor;
        public int HolesLayer, HolesColor;
        public int PlyBondaryLayer, PlyBondaryColor;
        public int PlyDirectionLayer, PlyDirectionColor;
        public int MarkersLayer, MarkersColor;
        public int PlyOriginLayer, PlyOriginColor;
        public int TextLayer, TextColor;
        public int MarkersCutLayer, MarkersCutColor;
        public int areaStampaLayer, areastampaColor;
        public int areaInternaLayer, areaInternaColor;
        public int esternoDisegnoLayer, esternoDisegnoColor;
    }
}
