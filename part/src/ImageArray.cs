/*
 * Stores and restores a per-pixel lookup table that maps each destination pixel to a source
 * position, then uses it to resample raw image bytes. A text writer and text reader handle one
 * format. Binary writers produce headers of 56 or 200 bytes of little-endian doubles followed by
 * 32-bit integers, and two binary readers parse them back into fields. After a load, those fields
 * let checkImg compare the stored parameters with the current ones. The loaded PointF table drives
 * arrayImageComputation, which copies source bytes into a destination buffer and can fill unmapped
 * pixels by averaging their neighbours.
 */
using System;
using System.Drawing;
using System.IO;

public class ImageArray
{
    private bool _loaded;

    /// <summary>
    /// Format marker read from the file's first value: 1.0 for the text and 56-byte binary layouts,
    /// 1.1 for the 200-byte layout. loadImageArrayPointF2 tests it with `&gt; 1` to decide whether
    /// the extended header is present.
    /// </summary>
    private double _release;

    private string _fileimage;

    /// <summary>
    /// Flat integer table filled by loadImageArray and scanned by noPixel, where a value of 0 marks
    /// a pixel that has no source.
    /// </summary>
    private int[] _arrayINt;

    /// <summary>
    /// Stream opened by loadImageArrayPointF2 and kept as a field so that chiudiFileStream can
    /// close it later.
    /// </summary>
    private FileStream fs;

    /// <summary>
    /// Lookup table indexed [x, y] over _width by _height. Each entry holds the source coordinates
    /// for that destination pixel, and (0,0) means unmapped.
    /// </summary>
    private PointF[,] _arrayPointF;

    private int _length;

    private double _k1;

    private double _k2;

    private double _or;

    private double _vert;

    /// <summary>
    /// _width and _height are set by the loaders and used by _getPointf to size its table, so they
    /// must be read before the point data is unpacked.
    /// </summary>
    private int _width;

    private int _height;

    private double _angle;

    private bool _usaArray;

    private double _StrechtX;

    private double _StrechtY;

    private bool _donutCorrection;

    private double[] _donutParam;

    /// <summary>
    /// Corner and shift values exist only in release &gt;1 files. They stay at default (0,0) until
    /// such a file is loaded.
    /// </summary>
    private PointF _tlcorner;

    private PointF _blcorner;

    private PointF _trcorner;

    private PointF _brcorner;

    private PointF _shift;

    /// <summary>
    /// Leaves the file path empty and all parameters at zero, so a later load or save needs a path
    /// that this constructor never sets.
    /// </summary>
    public ImageArray()
    {
        _fileimage = "";
        _usaArray = false;
        _k1 = 0.0;
        _k2 = 0.0;
        _or = 0.0;
        _vert = 0.0;
        _loaded = false;
    }

    /// <summary>
    /// Only records the path and lens parameters. No file is read until one of the load methods
    /// runs, so _loaded starts false.
    /// </summary>
    public ImageArray(string fileimage, double k1, double k2, double or, double vert)
    {
        _fileimage = fileimage;
        _usaArray = false;
        _k1 = k1;
        _k2 = k2;
        _or = or;
        _vert = vert;
        _loaded = false;
    }

    public string fileImage
    {
        get
        {
            return _fileimage;
        }
    }

    public int[] ArrayInt
    {
        get
        {
            return _arrayINt;
        }
        set
        {
            _arrayINt = value;
        }
    }

    public bool loaded
    {
        get
        {
            return _loaded;
        }
        set
        {
            _loaded = value;
        }
    }

    public PointF[,] ArrayPointf
    {
        get
        {
            return _arrayPointF;
        }
        set
        {
            _arrayPointF = value;
        }
    }

    public bool UsaArray { get => _usaArray; set => _usaArray = value; }

    /// <summary>
    /// Splits a byte buffer into 32-bit integers, four bytes at a time, in the machine's byte
    /// order. Trailing bytes that cannot fill a whole integer are dropped; for example, 10 bytes
    /// give 2 integers and the last 2 bytes are ignored.
    /// </summary>
    private int[] _getInts(byte[] p)
    {
        int[] array = new int[p.Length / 4];
        int i = 0;
        int num = 0;
        while(num < array.Length)
        {
            byte[] value = new byte[4]
            {
                p[i],
                p[i + 1],
                p[i + 2],
                p[i + 3]
            };
            array[num] = BitConverter.ToInt32(value, 0);
            num++;
            i += 4;
        }
        return array;
    }

    /// <summary>
    /// Reinterprets the first 8 bytes as an IEEE 754 double in the machine's byte order. This is
    /// the reverse of _DoubleToBytes on little-endian machines.
    /// </summary>
    private double _BytesToDouble(byte[] bytes)
    {
        return BitConverter.Int64BitsToDouble(BitConverter.ToInt64(bytes, 0));
    }

    /// <summary>
    /// BinaryWriter always writes the double little-endian, so the 8 bytes have a fixed order in
    /// the file.
    /// </summary>
    private byte[] _DoubleToBytes(double d)
    {
        byte[] array = new byte[8];
        BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream(array));
        binaryWriter.Write(d);
        binaryWriter.Close();
        return array;
    }

    /// <summary>
    /// Packs each point as two little-endian Int32 values, X*100 then Y*100 rounded, visiting x in
    /// the outer loop and y in the inner loop. _getPointf expects exactly this order. For example,
    /// (3.217, 5.0) becomes 322 and 500, which load back as (3.22, 5.0), so precision is limited to
    /// hundredths.
    /// </summary>
    private byte[] _getBytes(PointF[,] p, int w, int h)
    {
        // The buffer size comes from p.Length, while the loops are bounded by w and h, so w*h
        // should equal the array's size.
        byte[] array = new byte[p.Length * 4 * 2];
        int num = 0;
        for(int i = 0; i < w; i++)
        {
            for(int j = 0; j < h; j++)
            {
                int value = (int)Math.Round(p[i, j].X * 100f, 0);
                byte[] array2 = new byte[4];
                BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream(array2));
                binaryWriter.Write(value);
                binaryWriter.Close();
                array[num] = array2[0];
                array[num + 1] = array2[1];
                array[num + 2] = array2[2];
                array[num + 3] = array2[3];
                num += 4;
                value = (int)Math.Round(p[i, j].Y * 100f, 0);
                binaryWriter = new BinaryWriter(new MemoryStream(array2));
                binaryWriter.Write(value);
                binaryWriter.Close();
                array[num] = array2[0];
                array[num + 1] = array2[1];
                array[num + 2] = array2[2];
                array[num + 3] = array2[3];
                num += 4;
            }
        }
        return array;
    }

    /// <summary>
    /// Serialises each integer as 4 little-endian bytes in sequence, so the output holds exactly 4
    /// bytes per input value.
    /// </summary>
    private byte[] _getBytes(int[] p)
    {
        byte[] array = new byte[p.Length * 4];
        int i = 0;
        int num = 0;
        while(num < p.Length)
        {
            byte[] array2 = new byte[4];
            BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream(array2));
            binaryWriter.Write(p[num]);
            binaryWriter.Close();
            array[i] = array2[0];
            array[i + 1] = array2[1];
            array[i + 2] = array2[2];
            array[i + 3] = array2[3];
            num++;
            i += 4;
        }
        return array;
    }

    /// <summary>
    /// Writes the text layout that loadImageArrayPointf_old reads: a version line "1", then k1, k2,
    /// or, vert, width and height, then X*100 and Y*100 as rounded integers, one per line, with y
    /// varying fastest. Numbers are formatted with the current culture, so the reader must run
    /// under the same culture to parse them.
    /// </summary>
    public void saveImageArrayTofile(PointF[,] puntiDest, double k1, double k2, double or, double vert, int width, int height)
    {
        double num = 1.0;
        StreamWriter streamWriter = new StreamWriter(_fileimage);
        streamWriter.WriteLine(num.ToString());
        streamWriter.WriteLine(k1.ToString());
        streamWriter.WriteLine(k2.ToString());
        streamWriter.WriteLine(or.ToString());
        streamWriter.WriteLine(vert.ToString());
        streamWriter.WriteLine(width.ToString());
        streamWriter.WriteLine(height.ToString());
        for(int i = 0; i < width; i++)
        {
            for(int j = 0; j < height; j++)
            {
                string text = ((int)Math.Round(puntiDest[i, j].X * 100f, 0)).ToString();
                streamWriter.WriteLine(text);
                text = ((int)Math.Round(puntiDest[i, j].Y * 100f, 0)).ToString();
                streamWriter.WriteLine(text);
            }
        }
        streamWriter.Close();
    }

    /// <summary>
    /// Writes the release 1.1 binary layout. The header is 25 doubles: release, k1, k2, or, vert,
    /// width, height and angle at offsets 0–56, then 17 more from offset 64. Those 17 are StrechtX,
    /// StrechtY, a 1/0 donut flag, four donut parameters, and X/Y pairs for the four corners and
    /// the shift, ending at offset 200. After the header comes the point data from _getBytes.
    /// donutParam must have at least 4 elements.
    /// </summary>
    public void saveImageArrayTofile2(PointF[,] puntiDest, double k1, double k2, double or, double vert, int width, int height, double angleRot, double StrechtX, double StrechtY, bool donutCorrection, double[] donutParam, PointF tlcorner, PointF blcorner, PointF trcorner, PointF brcorner, PointF shift)
    {
        double release = 1.1;
        byte[] bytesRelease = _DoubleToBytes(release);
        byte[] bytesK1 = _DoubleToBytes(k1);
        byte[] bytesK2 = _DoubleToBytes(k2);
        byte[] bytesOr = _DoubleToBytes(or);
        byte[] bytesVert = _DoubleToBytes(vert);
        byte[] bytesWidth = _DoubleToBytes(width);
        byte[] bytesHeight = _DoubleToBytes(height);
        byte[] bytesAngle = _DoubleToBytes(angleRot);
        byte[] bytesStrechtX = _DoubleToBytes(StrechtX);
        byte[] bytesStrechtY = _DoubleToBytes(StrechtY);
        // The boolean is stored as the double 1 or 0, and the reader treats only an exact 1 as
        // true.
        byte[] bytesDonutCorrection = _DoubleToBytes(donutCorrection ? 1 : 0);
        byte[] bytesDonutParam0 = _DoubleToBytes(donutParam[0]);
        byte[] bytesDonutParam1 = _DoubleToBytes(donutParam[1]);
        byte[] bytesDonutParam2 = _DoubleToBytes(donutParam[2]);
        byte[] bytesDonutParam3 = _DoubleToBytes(donutParam[3]);
        byte[] bytesTlcornerX = _DoubleToBytes(tlcorner.X);
        byte[] bytesTlcornerY = _DoubleToBytes(tlcorner.Y);
        byte[] bytesBlcornerX = _DoubleToBytes(blcorner.X);
        byte[] bytesBlcornerY = _DoubleToBytes(blcorner.Y);
        byte[] bytesTrcornerX = _DoubleToBytes(trcorner.X);
        byte[] bytesTrcornerY = _DoubleToBytes(trcorner.Y);
        byte[] bytesBrcornerX = _DoubleToBytes(brcorner.X);
        byte[] bytesBrcornerY = _DoubleToBytes(brcorner.Y);
        byte[] bytesShiftX = _DoubleToBytes(shift.X);
        byte[] bytesShiftY = _DoubleToBytes(shift.Y);
        FileStream fileStream = new FileStream(_fileimage, FileMode.Create, FileAccess.Write);
        byte[] array = _getBytes(puntiDest, width, height);
        // The fixed 200 equals 25 doubles × 8 bytes. Adding a header field requires changing this
        // size and the reader's offsets together.
        byte[] array2 = new byte[200 + array.Length];
        Array.Copy(bytesRelease, 0, array2, 0, 8);
        Array.Copy(bytesK1, 0, array2, 8, 8);
        Array.Copy(bytesK2, 0, array2, 16, 8);
        Array.Copy(bytesOr, 0, array2, 24, 8);
        Array.Copy(bytesVert, 0, array2, 32, 8);
        Array.Copy(bytesWidth, 0, array2, 40, 8);
        Array.Copy(bytesHeight, 0, array2, 48, 8);
        Array.Copy(bytesAngle, 0, array2, 56, 8);
        // From here on, num tracks the write offset. After the 17 extra doubles it reaches 200,
        // which is where the point data begins.
        int num = 64;
        Array.Copy(bytesStrechtX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesStrechtY, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesDonutCorrection, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesDonutParam0, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesDonutParam1, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesDonutParam2, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesDonutParam3, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesTlcornerX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesTlcornerY, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesBlcornerX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesBlcornerY, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesTrcornerX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesTrcornerY, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesBrcornerX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesBrcornerY, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesShiftX, 0, array2, num, 8);
        num += 8;
        Array.Copy(bytesShiftY, 0, array2, num, 8);
        num += 8;
        Array.Copy(array, 0, array2, num, array.Length);
        fileStream.Write(array2, 0, array2.Length);
        fileStream.Close();
    }

    /// <summary>
    /// Writes a 56-byte header of release 1.0 (release, k1, k2, or, vert, width, height), followed
    /// by every third input integer as Int32. For example, indici of length 9 stores the elements
    /// at 0, 3 and 6. loadImageArray reads back exactly this layout.
    /// </summary>
    public void saveImageArrayTofile(int[] indici, double k1, double k2, double or, double vert, double width, double height)
    {
        double release = 1.0;
        // The loop bound i < Length-2 means a trailing group of fewer than three values is
        // skipped. With length 10, it keeps indices 0, 3 and 6, which fills the 3 slots.
        int[] array = new int[indici.Length / 3];
        int indice = 0;
        for(int i = 0; i < indici.Length - 2; i += 3)
        {
            array[indice] = indici[i];
            indice++;
        }
        indici = array;
        byte[] bytesRelease = _DoubleToBytes(release);
        byte[] bytesK1 = _DoubleToBytes(k1);
        byte[] bytesK2 = _DoubleToBytes(k2);
        byte[] bytesOr = _DoubleToBytes(or);
        byte[] bytesVert = _DoubleToBytes(vert);
        byte[] bytesWidth = _DoubleToBytes(width);
        byte[] bytesHeight = _DoubleToBytes(height);
        FileStream fileStream = new FileStream(_fileimage, FileMode.Create, FileAccess.Write);
        byte[] array2 = _getBytes(indici);
        byte[] array3 = new byte[56 + array2.Length];
        Array.Copy(bytesRelease, 0, array3, 0, 8);
        Array.Copy(bytesK1, 0, array3, 8, 8);
        Array.Copy(bytesK2, 0, array3, 16, 8);
        Array.Copy(bytesOr, 0, array3, 24, 8);
        Array.Copy(bytesVert, 0, array3, 32, 8);
        Array.Copy(bytesWidth, 0, array3, 40, 8);
        Array.Copy(bytesHeight, 0, array3, 48, 8);
        Array.Copy(array2, 0, array3, 56, array2.Length);
        fileStream.Write(array3, 0, array3.Length);
        fileStream.Close();
    }

    /// <summary>
    /// Returns true only when every parameter equals the value stored by the last binary load. k1,
    /// k2, or and vert are compared through their default string forms, and the rest with Equals,
    /// so any tiny float difference counts as a mismatch. Before any load, the stored values are
    /// zero and the corners are empty.
    /// </summary>
    public bool checkImg(Size bmSize, double k1, double k2, double or, double vert, double angle, double StrechtX, double StrechtY, bool donutCorrection, double[] donutParam, PointF tlcorner, PointF blcorner, PointF trcorner, PointF brcorner, PointF shift)
    {
        if(!(k1.ToString().Equals(_k1.ToString())&& k2.ToString().Equals(_k2.ToString())&& or.ToString().Equals(_or.ToString())&& vert.ToString().Equals(_vert.ToString())&& bmSize.Width.Equals(_width) && bmSize.Height.Equals(_height) && angle.Equals(_angle)))
        {
            return false;
        }
        // donutParam must hold at least 4 values. The stored _donutParam is only created when a
        // release >1 file was loaded; without it the settings do not match.
        if(StrechtX.Equals(_StrechtX)&& StrechtY.Equals(_StrechtY)&& donutCorrection.Equals(_donutCorrection)&& _donutParam != null&& donutParam[0].Equals(_donutParam[0])&& donutParam[1].Equals(_donutParam[1])&& donutParam[2].Equals(_donutParam[2])&& donutParam[3].Equals(_donutParam[3])&& tlcorner.Equals(_tlcorner) && blcorner.Equals(_blcorner) && trcorner.Equals(_trcorner) && brcorner.Equals(_brcorner) && shift.Equals(_shift))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a stride*height buffer in which the first byte of every 3-byte group becomes 255 when
    /// the matching _arrayINt entry is 0. The output index steps by 3 per table entry without
    /// adding stride padding. Entries whose position would fall within the last 3 bytes are
    /// skipped. _arrayINt must be loaded first, via loadImageArray or the ArrayInt setter.
    /// </summary>
    public byte[] noPixel(int width, int height, int stride)
    {
        byte[] array = new byte[stride * height];
        for(int i = 0; i < array.Length - 1; i++)
        {
            array[i] = 0;
        }
        int num = 0;
        for(int j = 0; j < _arrayINt.Length; j++)
        {
            if( num < array.Length - 3)
            {
                if(_arrayINt[j] == 0)
                {
                    array[num] = byte.MaxValue;
                }
            }
            num += 3;
        }
        return array;
    }

    /// <summary>
    /// Repeats the delete until the file no longer exists, so the method does not return while the
    /// path still exists.
    /// </summary>
    public void deleteFileImageArray()
    {
        while(File.Exists(_fileimage))
        {
            if(File.Exists(_fileimage))
            {
                File.Delete(_fileimage);
            }
        }
    }

    /// <summary>
    /// Parses the text layout from the first saveImageArrayTofile, dividing each coordinate by 100.
    /// On any read or parse failure it closes the reader, deletes the file, and returns whatever
    /// _arrayPointF holds. That can be null, the previous table, or a newly allocated and partly
    /// filled one, and _loaded stays unchanged.
    /// </summary>
    public PointF[,] loadImageArrayPointf_old()
    {
        StreamReader streamReader = new StreamReader(_fileimage);
        try
        {
            _release = double.Parse(streamReader.ReadLine());
            _k1 = double.Parse(streamReader.ReadLine());
            _k2 = double.Parse(streamReader.ReadLine());
            _or = double.Parse(streamReader.ReadLine());
            _vert = double.Parse(streamReader.ReadLine());
            _width = int.Parse(streamReader.ReadLine());
            _height = int.Parse(streamReader.ReadLine());
            _arrayPointF = new PointF[_width, _height];
            for(int i = 0; i < _width; i++)
            {
                int j = 0;
                while(j < _height)
                {
                    string text = streamReader.ReadLine();
                    float x = float.Parse(text) / 100f;
                    text = streamReader.ReadLine();
                    float y = float.Parse(text) / 100f;
                    _arrayPointF[i, j] = new PointF(x, y);
                    j++;
                }
            }
            _loaded = true;
            streamReader.Close();
        }
        catch
        {
            streamReader.Close();
            File.Delete(_fileimage);
        }
        return _arrayPointF;
    }

    /// <summary>
    /// Rebuilds the [x, y] table from consecutive X, Y integer pairs divided by 100, with y varying
    /// fastest. This matches _getBytes. It needs _width*_height*2 integers, using _width and
    /// _height from the header that was just read.
    /// </summary>
    private PointF[,] _getPointf(int[] _aint)
    {
        PointF[,] array = new PointF[_width, _height];
        int num = 0;
        for(int i = 0; i < _width; i++)
        {
            int j = 0;
            while(j < _height)
            {
                float x = _aint[num] / 100f;
                num++;
                float y = _aint[num] / 100f;
                num++;
                array[i, j] = new PointF(x, y);
                j++;
            }
        }
        return array;
    }

    /// <summary>
    /// Closes the stream opened by loadImageArrayPointF2, which has already closed it after
    /// reading.
    /// </summary>
    public void chiudiFileStream()
    {
        fs.Close();
    }

    /// <summary>
    /// Reads the whole file into memory, decodes the fixed header doubles at offsets 0–56 into
    /// fields, and truncates width and height to int. The remaining bytes are then unpacked into
    /// the point table via _getInts and _getPointf. The result is both stored in _arrayPointF and
    /// returned.
    /// </summary>
    public PointF[,] loadImageArrayPointF2()
    {
        fs = new FileStream(_fileimage, FileMode.Open);
        byte[] array = new byte[fs.Length];
        fs.Read(array, 0, array.Length);
        byte[] bytesRelease = new byte[8];
        Array.Copy(array, 0, bytesRelease, 0, 8);
        _release = _BytesToDouble(bytesRelease);
        byte[] bytesK1 = new byte[8];
        Array.Copy(array, 8, bytesK1, 0, 8);
        _k1 = _BytesToDouble(bytesK1);
        byte[] bytesK2 = new byte[8];
        Array.Copy(array, 16, bytesK2, 0, 8);
        _k2 = _BytesToDouble(bytesK2);
        byte[] bytesOr = new byte[8];
        Array.Copy(array, 24, bytesOr, 0, 8);
        _or = _BytesToDouble(bytesOr);
        byte[] bytesVert = new byte[8];
        Array.Copy(array, 32, bytesVert, 0, 8);
        _vert = _BytesToDouble(bytesVert);
        byte[] bytesWidth = new byte[8];
        Array.Copy(array, 40, bytesWidth, 0, 8);
        _width = (int)_BytesToDouble(bytesWidth);
        byte[] bytesHeight = new byte[8];
        Array.Copy(array, 48, bytesHeight, 0, 8);
        _height = (int)_BytesToDouble(bytesHeight);
        byte[] bytesAngle = new byte[8];
        Array.Copy(array, 56, bytesAngle, 0, 8);
        _angle = _BytesToDouble(bytesAngle);
        int num = 64;
        // This sizing assumes 64 header bytes; the extended branch below replaces it with length
        // minus 200.
        byte[] array2 = new byte[array.Length - 64];
        // A release bytesRelease above 1 marks the 200-byte header written by saveImageArrayTofile2;
        // release 1.0 files have the point data right after byte 64.
        if(_release > 1)
        {
            // A new array is created on each extended load, so checkImg sees donut parameters only
            // after a release >1 file has been read.
            _donutParam = new double[4];
            array2 = new byte[array.Length - 200];
            byte[] array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _StrechtX = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _StrechtY = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _donutCorrection = _BytesToDouble(array3) == 1;
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _donutParam[0] = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _donutParam[1] = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _donutParam[2] = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            _donutParam[3] = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            double x = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            double y = _BytesToDouble(array3);
            num += 8;
            _tlcorner = new PointF((float)x, (float)y);
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            x = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            y = _BytesToDouble(array3);
            num += 8;
            _blcorner = new PointF((float)x, (float)y);
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            x = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            y = _BytesToDouble(array3);
            num += 8;
            _trcorner = new PointF((float)x, (float)y);
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            x = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            y = _BytesToDouble(array3);
            num += 8;
            _brcorner = new PointF((float)x, (float)y);
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            x = _BytesToDouble(array3);
            num += 8;
            array3 = new byte[8];
            Array.Copy(array, num, array3, 0, 8);
            y = _BytesToDouble(array3);
            num += 8;
            _shift = new PointF((float)x, (float)y);
        }
        // num is 64 or 200 here, depending on the branch, so the copy starts right after whichever
        // header was parsed.
        Array.Copy(array, num, array2, 0, array2.Length);
        fs.Close();
        int[] p = _getInts(array2);
        _arrayPointF = _getPointf(p);
        return _arrayPointF;
    }

    /// <summary>
    /// Reads the 56-byte release 1.0 header written by the int[] overload of saveImageArrayTofile.
    /// Everything after byte 56 becomes _arrayINt. Angle and the extended fields are not read here,
    /// so they keep their earlier values.
    /// </summary>
    public int[] loadImageArray()
    {
        FileStream fileStream = new FileStream(_fileimage, FileMode.Open);
        byte[] array = new byte[fileStream.Length];
        fileStream.Read(array, 0, array.Length);
        byte[] bytesRelease = new byte[8];
        Array.Copy(array, 0, bytesRelease, 0, 8);
        _release = _BytesToDouble(bytesRelease);
        byte[] bytesK1 = new byte[8];
        Array.Copy(array, 8, bytesK1, 0, 8);
        _k1 = _BytesToDouble(bytesK1);
        byte[] bytesK2 = new byte[8];
        Array.Copy(array, 16, bytesK2, 0, 8);
        _k2 = _BytesToDouble(bytesK2);
        byte[] bytesOr = new byte[8];
        Array.Copy(array, 24, bytesOr, 0, 8);
        _or = _BytesToDouble(bytesOr);
        byte[] bytesVert = new byte[8];
        Array.Copy(array, 32, bytesVert, 0, 8);
        // vert is read whole, as in loadImageArrayPointF2, so checkImg matches a fractional vert.
        _vert = _BytesToDouble(bytesVert);
        byte[] bytesWidth = new byte[8];
        Array.Copy(array, 40, bytesWidth, 0, 8);
        _width = (int)_BytesToDouble(bytesWidth);
        byte[] bytesHeight = new byte[8];
        Array.Copy(array, 48, bytesHeight, 0, 8);
        _height = (int)_BytesToDouble(bytesHeight);
        byte[] array2 = new byte[array.Length - 56];
        Array.Copy(array, 56, array2, 0, array2.Length);
        fileStream.Close();
        _arrayINt = _getInts(array2);
        return _arrayINt;
    }

    /// <summary>
    /// For each of the profpxl bytes of pixel (x, y), it averages the same byte in the 8
    /// neighbours, skipping any that equal empyColor. For example, neighbour values 10 and 20 with
    /// six empty neighbours give somma 30, conta 2, and a result of 15. Offsets use the same
    /// y*stride + profpxl + x*profpxl formula as arrayImageComputation, so both address the same
    /// bytes.
    /// </summary>
    private void filtro3(int x, int y, int profpxl, ref byte[] destBts, int bdDestStride, byte empyColor)
    {
        // The extra profpxl term shifts every pixel one slot to the right, so pixel x starts at
        // byte (x+1)*profpxl within its row.
        int centro = y * bdDestStride + profpxl + x * profpxl;
        int sopraSinistra = (y - 1) * bdDestStride + profpxl + (x - 1) * profpxl;
        int sopra = (y - 1) * bdDestStride + profpxl + x * profpxl;
        int sopraDestra = (y - 1) * bdDestStride + profpxl + (x + 1) * profpxl;
        int sinistra = y * bdDestStride + profpxl + (x - 1) * profpxl;
        int destra = y * bdDestStride + profpxl + (x + 1) * profpxl;
        int sottoSinistra = (y + 1) * bdDestStride + profpxl + (x - 1) * profpxl;
        int sotto = (y + 1) * bdDestStride + profpxl + x * profpxl;
        int sottoDestra = (y + 1) * bdDestStride + profpxl + (x + 1) * profpxl;

        for(int i = 0; i < profpxl; i++)
        {
            int somma = 0;
            int conta = 0;
            if(destBts[sopraSinistra + i] != empyColor)
            {
                somma += destBts[sopraSinistra + i];
                conta++;
            }
            if(destBts[sopra + i] != empyColor)
            {
                somma += destBts[sopra + i];
                conta++;
            }
            if(destBts[sopraDestra + i] != empyColor)
            {
                somma += destBts[sopraDestra + i];
                conta++;
            }
            if(destBts[sinistra + i] != empyColor)
            {
                somma += destBts[sinistra + i];
                conta++;
            }
            if(destBts[destra + i] != empyColor)
            {
                somma += destBts[destra + i];
                conta++;
            }
            if(destBts[sottoSinistra + i] != empyColor)
            {
                somma += destBts[sottoSinistra + i];
                conta++;
            }
            if(destBts[sotto + i] != empyColor)
            {
                somma += destBts[sotto + i];
                conta++;
            }
            if(destBts[sottoDestra + i] != empyColor)
            {
                somma += destBts[sottoDestra + i];
                conta++;
            }
            // When all 8 neighbours are empty, conta is 0 and the byte stays empty.
            byte media = (conta == 0) ? empyColor : (byte)((double)somma / conta);
            destBts[centro + i] = media;
        }
    }

    /// <summary>
    /// Fills destBts column by column over the [xstart, xend) × [ystart, yend) range by reading
    /// source coordinates from _arrayPointF. _arrayPointF must be loaded and cover those indices.
    /// Because i is the outer loop, the filter sees new values at x-1 and at y-1 in the current
    /// column. The x+1 and y+1 neighbours still hold whatever destBts contained before.
    /// </summary>
    public void arrayImageComputation(int xstart, int ystart, bool antiAliasingFilter, ref byte[] destBts, byte[] sourceBytes, int xend, int yend, int destWidth, int destHeight, int bdDestStride, int profpxl, byte empyColor, int bdSourceStride)
    {
        for(int i = xstart; i < xend; i++)
        {
            for(int j = ystart; j < yend; j++)
            {
                // A (0,0) table entry means no source pixel; with the filter on, it is filled from
                // neighbours already written. The first and last rows and columns are excluded
                // because the filter reads x-1, y-1, x+1 and y+1.
                if(antiAliasingFilter && _arrayPointF[i, j].Equals(new PointF(0f, 0f))&& i > 0 && j > 0&& i < destWidth - 1 && j < destHeight - 1)
                {
                    filtro3(i, j, profpxl, ref destBts, bdDestStride, empyColor);
                    continue;
                }
                // Source coordinates are truncated, not rounded. For example, entry (10.7, 4.2)
                // with profpxl 3 and source stride 300 gives sorgente = 4*300 + 3 + 10*3 = 1233.
                PointF pointF = new PointF(_arrayPointF[i, j].X, _arrayPointF[i, j].Y);
                int sorgente = (int)pointF.Y * bdSourceStride + profpxl + (int)pointF.X * profpxl;
                int destinazione = j * bdDestStride + profpxl + i * profpxl;
                // Only the first byte of each pixel is checked against the bounds, so destinazione + 2 and
                // sorgente + 2 rely on each row ending with at least two bytes of slack.
                if(destinazione > 0 && destinazione < destBts.Length&& sorgente > 0 && sorgente < sourceBytes.Length)
                {
                    // Exactly three bytes are copied whatever profpxl is. A fourth byte per pixel,
                    // if present, is left untouched, and a table entry of (0,0) copies from source
                    // pixel (0,0) when the filter is off.
                    destBts[destinazione] = sourceBytes[sorgente];
                    destBts[destinazione + 1] = sourceBytes[sorgente + 1];
                    destBts[destinazione + 2] = sourceBytes[sorgente + 2];
                }
            }
        }
    }
}
