/*
 * Builds the DXF layer table from a param file and checks its group-code text. Layers 1 to
 * numerolayer each get a 62 colour code. Layer 1, which no element names, gets colour 1; the
 * others get the colour of an element whose layer tag names them.
 */
using System.IO;
using DxfExport;
using paramM;
using Xunit;

public class DxfExportTests
{
    [Fact]
    public void LayerTableTakesTheColoursOfArcParam()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<numerolayer>3</numerolayer>\n<nettoLayer>2</nettoLayer><nettoColor>5</nettoColor>\n"
            + "<HolesLayer>3</HolesLayer><HolesColor>4</HolesColor><esternoDisegnoLayer>3</esternoDisegnoLayer><esternoDisegnoColor>6</esternoDisegnoColor>");
        // layer returns one DXF line per element, so joining with | lets each assert match code
        // and value pairs such as "  62|  5" across consecutive lines.
        var list = dxf_file.layer(new param(file));
        string dxf = string.Join("|", list);
        Assert.StartsWith("  0|SECTION|  2|HEADER|  9|$CLAYER", dxf);
        Assert.Contains("|LAYER|  2|1| 70|  0| 62|  1|  6|CONTINUOUS|  0|LAYER|  2|2| 70|  0| 62|  5|", dxf);
        // the last matching element sets the colour of a shared layer
        Assert.Contains("|LAYER|  2|3| 70|  0| 62|  6|  6|CONTINUOUS|  0|ENDTAB|", dxf);
        Assert.Contains("|STYLE|  2|STANDARD|", dxf);
        Assert.EndsWith("|SECTION|  2|BLOCKS|  0", dxf);
    }
}
