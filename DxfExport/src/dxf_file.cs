/*
 * Builds the opening of a DXF file as a list of text lines that alternate between group codes and
 * values. The HEADER section sets the current layer; the TABLES section holds one linetype, a
 * layer table and one text style; the list then opens the BLOCKS section. The layer count and the
 * colour of each layer come from the configuration passed in. The list ends on a "0" group code
 * inside the open BLOCKS section, so whatever line the caller appends next becomes that code's
 * value.
 */
using System;
using System.Collections.Generic;
using paramM;

namespace DxfExport
{
    public class dxf_file
    {
        public static List<String> layer(param p)
        {
            // Layers are named 1 through nl; if nl is zero or negative the loop never runs and the
            // layer table has no records.
            int nl = p.dxfConfigOutput.numerolayer;

            List<string> list = new List<string>();
            list.Add("  0");
            list.Add("SECTION");
            list.Add("  2");
            list.Add("HEADER");
            list.Add("  9");
            // Group 8 makes the layer named "1" the current layer, whether or not nl is at least
            // 1.
            list.Add("$CLAYER");
            list.Add("  8");
            list.Add("1");
            list.Add("  0");
            list.Add("ENDSEC");
            list.Add("  0");
            list.Add("SECTION");
            list.Add("  2");
            list.Add("TABLES");
            list.Add("  0");
            list.Add("TABLE");
            list.Add("  2");
            list.Add("LTYPE");
            list.Add(" 70");
            list.Add("  1");
            list.Add("  0");
            list.Add("LTYPE");
            list.Add("  2");
            list.Add("CONTINUOUS");
            list.Add(" 70");
            list.Add(" 64");
            list.Add("  3");
            list.Add("SOLIDLINE");
            list.Add(" 72");
            list.Add(" 65");
            list.Add(" 73");
            list.Add("  0");
            list.Add(" 40");
            list.Add("0.0000");
            list.Add("  0");
            list.Add("ENDTAB");
            list.Add("  0");
            list.Add("TABLE");
            list.Add("  2");
            list.Add("LAYER");
            list.Add(" 70");
            // Group 70 gives the table's maximum entry count, and it is written as 14 whatever nl
            // is.
            list.Add("  14");
            // This group code prefixes the first LAYER record; each loop pass ends with another
            // "0", which prefixes the next record or the ENDTAB after the loop.
            list.Add("  0");

            for (int i = 1; i <= nl; ++i)
            {
                list.Add("LAYER");
                list.Add("  2");
                list.Add(i.ToString());
                list.Add(" 70");
                list.Add("  0");
                list.Add(" 62");

                // Colour 1 is used for any layer number that matches none of the configured layers
                // below.
                int color = 1;

                // Layers are matched by comparing the text of the index with the text of each
                // configured layer number. The checks run in sequence and later matches overwrite
                // earlier ones. For example, if nettoLayer and TextLayer were both 3, layer 3
                // would get TextColor.
                string str_tmp = i.ToString();

                if (str_tmp.Equals(p.dxfConfigOutput.CloneAreaLayer.ToString()))
                    color = p.dxfConfigOutput.CloneAreaColor;

                if (str_tmp.Equals(p.dxfConfigOutput.nettoLayer.ToString()))
                {
                    color = p.dxfConfigOutput.nettoColor;
                }

                if (str_tmp.Equals(p.dxfConfigOutput.TurnPointLayer.ToString()))
                    color = p.dxfConfigOutput.TurnPointColor;

                if (str_tmp.Equals(p.dxfConfigOutput.CurvepointLayer.ToString()))
                    color = p.dxfConfigOutput.CurvepointColor;

                if (str_tmp.Equals(p.dxfConfigOutput.HolesLayer.ToString()))
                    color = p.dxfConfigOutput.HolesColor;

                if (str_tmp.Equals(p.dxfConfigOutput.PlyBondaryLayer.ToString()))
                    color = p.dxfConfigOutput.PlyBondaryColor;

                if (str_tmp.Equals(p.dxfConfigOutput.PlyDirectionLayer.ToString()))
                    color = p.dxfConfigOutput.PlyDirectionColor;

                if (str_tmp.Equals(p.dxfConfigOutput.MarkersLayer.ToString()))
                    color = p.dxfConfigOutput.MarkersColor;

                if (str_tmp.Equals(p.dxfConfigOutput.PlyOriginLayer.ToString()))
                {
                    color = p.dxfConfigOutput.PlyOriginColor;
                }

                if (str_tmp.Equals(p.dxfConfigOutput.TextLayer.ToString()))
                    color = p.dxfConfigOutput.TextColor;

                if (str_tmp.Equals(p.dxfConfigOutput.MarkersCutLayer.ToString()))
                    color = p.dxfConfigOutput.MarkersCutColor;

                if (str_tmp.Equals(p.dxfConfigOutput.areaStampaLayer.ToString()))
                {
                    color = p.dxfConfigOutput.areastampaColor;
                }
                if (str_tmp.Equals(p.dxfConfigOutput.areaInternaLayer.ToString()))
                {
                    color = p.dxfConfigOutput.areaInternaColor;
                }
                if (str_tmp.Equals(p.dxfConfigOutput.esternoDisegnoLayer.ToString()))
                {
                    color = p.dxfConfigOutput.esternoDisegnoColor;
                }

                // This is the value for the group 62 code written above, the layer's colour
                // number.
                list.Add("  " + color.ToString());
                list.Add("  6");
                list.Add("CONTINUOUS");
                list.Add("  0");
            }

            // Closes the layer table; its preceding "0" comes from the last loop pass, or from the
            // line before the loop when there are no layers.
            list.Add("ENDTAB");
            list.Add("  0");
            list.Add("TABLE");
            list.Add("  2");
            list.Add("STYLE");
            list.Add(" 70");
            list.Add("  1");
            list.Add("  0");
            // A single STANDARD style, with group 40 height 0, width factor 1 and font file "txt".
            list.Add("STYLE");
            list.Add("  2");
            list.Add("STANDARD");
            list.Add(" 70");
            list.Add("  0");
            list.Add(" 40");
            list.Add("0.0000");
            list.Add(" 41");
            list.Add("1.0000");
            list.Add(" 50");
            list.Add("0.0000");
            list.Add(" 71");
            list.Add("  0");
            list.Add(" 42");
            list.Add("1.0000");
            list.Add("  3");
            list.Add("txt");
            list.Add("  4");
            list.Add("   ");
            list.Add("  0");
            list.Add("ENDTAB");
            list.Add("  0");
            list.Add("ENDSEC");
            list.Add("  0");
            list.Add("SECTION");
            list.Add("  2");
            list.Add("BLOCKS");
            // This trailing "0" leaves the BLOCKS section open for the caller to continue.
            list.Add("  0");

            return list;
        }
    }
}
