using System.Collections;

public class Md5Hasher
{
    // MD5 constants
    private const int S11 = 7;
    private const int S12 = 12;
    private const int S13 = 17;
    private const int S14 = 22;
    private const int S21 = 5;
    private const int S22 = 9;
    private const int S23 = 14;
    private const int S24 = 20;
    private const int S31 = 4;
    private const int S32 = 11;
    private const int S33 = 16;
    private const int S34 = 23;
    private const int S41 = 6;
    private const int S42 = 10;
    private const int S43 = 15;
    private const int S44 = 21;

    /// <summary>
    /// Chaining state for the hash. Initialize sets these four words, and Transform adds each
    /// block's result into them. A hash is valid only if Initialize ran just before it.
    /// </summary>
    private static uint stateA; // 0x67452301;
    private static uint stateB; // 0xefcdab89;
    private static uint stateC; // 0x98badcfe;
    private static uint stateD; // 0x10325476;

    // Auxiliar functions
    private static uint AuxF(uint x, uint y, uint z)
    {
	// Bitwise select: each result bit comes from y where x has a 1 and from z where x has a 0.
	return (x & y) | (~x & z);
    }

    private static uint AuxG(uint x, uint y, uint z)
    {
	// Bitwise select keyed on z: bits come from x where z has a 1 and from y where z has a 0.
	return (x & z) | (y & ~z);
    }
    
    private static uint AuxH(uint x, uint y, uint z)
    {
	return x ^ y ^ z;
    }
    
    private static uint AuxI(uint x, uint y, uint z)
    {
	// Mixes y with the OR of x and the complement of z. This gives round four its nonlinearity.
	return y ^ (x | ~z);
    }
    
    /// <summary>
    /// A single step updates only a, through ref, so the caller's variable changes. The argument
    /// order in Transform rotates which of the four words is a.
    /// </summary>
    private static void StepFF(ref uint a, uint b, uint c, uint d, uint
            x, int s, uint t) 
    {
        a = a + AuxF(b, c, d) + x + t;
        // Rotates left by s. Because a is uint, >> is a logical shift. s is always between 4 and
        // 23, so neither shift count is 0 or 32.
        a = a << s | a >> (32 - s);
        a = a + b;
    }
    
    private static void StepGG(ref uint a, uint b, uint c, uint d, uint
            x, int s, uint t) 
    {
        a = a + AuxG(b, c, d) + x + t;
        a = a << s | a >> (32 - s);
        a = a + b;
    }
    
    private static void StepHH(ref uint a, uint b, uint c, uint d, uint
            x, int s, uint t) 
    {
        a = a + AuxH(b, c, d) + x + t;
        a = a << s | a >> (32 - s);
        a = a + b;
    }
    
    private static void StepII(ref uint a, uint b, uint c, uint d, uint
            x, int s, uint t) 
    {
        a = a + AuxI(b, c, d) + x + t;
        a = a << s | a >> (32 - s);
        a = a + b;
    }
    
    private static void Initialize() 
    {
        stateA = 0x67452301;
        stateB = 0xefcdab89;
        stateC = 0x98badcfe;
        stateD = 0x10325476;
    }
    
    /// <summary>
    /// Appends the 0x80 marker and zero bytes, then the bit length as 8 little-endian bytes, so the
    /// total is a multiple of 64 bytes. It then packs the result into little-endian 32-bit words.
    /// </summary>
    private static uint[] PadMessage(byte[] data) 
    {
        int padCount; int totalLength;
        int length = data.Length;
        int addMarker = 1;

	int remainder;
	
	remainder = length % 64;
	
        // Length 3: 3 data bytes, the marker, 52 zeros and 8 length bytes make 64, and totalLength
        // is 3 - 3 + 64 = 64.
        if (remainder < 56) 
        {
            padCount = 55 - remainder;
	    totalLength = length - remainder + 64;
        } 
        else if (remainder == 56)
        {
            // Length 56: no marker and no zeros, just the 8 length bytes, for 64 bytes in one
            // block.
            padCount = 0;
            addMarker = 0;
            totalLength = length + 8;
        } 
        else 
        {
            // Remainder 60: 60 + 1 + 59 + 8 = 128 bytes, and totalLength is 60 + 64 - 60 + 64 =
            // 128, so it spans two blocks.
            padCount = 63 - remainder + 56;
            totalLength = length + 64 - remainder + 64;
        }

        ArrayList bytes = new ArrayList(data);
    
        if (addMarker == 1)
        {
            bytes.Add((byte)0x80);
        }
        for (int i = 0; i < padCount; i++)
        {
            bytes.Add((byte)0);
        }
        // The length is cast to ulong before multiplying, so the bit count cannot overflow int.
        ulong bitLength = (ulong)length * 8;
        byte b0 = (byte)(bitLength &   0xff);
        byte b1 = (byte)((bitLength >> 8) &  0xff);
        byte b2 = (byte)((bitLength >> 16) & 0xff);
        byte b3 = (byte)((bitLength >> 24) & 0xff);
        byte b4 = (byte)((bitLength >> 32) & 0xff);
        byte b5 = (byte)((bitLength >> 40) & 0xff);
        byte b6 = (byte)((bitLength >> 48) & 0xff);
        // A shift by 56 leaves only 8 bits, so this byte needs no mask.
        byte b7 = (byte)((bitLength >> 56));
	
        bytes.Add(b0);
        bytes.Add(b1);
        bytes.Add(b2);
        bytes.Add(b3);
        bytes.Add(b4);
        bytes.Add(b5);
        bytes.Add(b6);
        bytes.Add(b7);
        
        byte[] padded = (byte[]) bytes.ToArray(typeof(byte));
        
        // totalLength is a multiple of 64, so words holds a multiple of 16 entries. Transform
        // relies on this when it reads x[i + 15].
        uint[] words = new uint[totalLength / 4];
        long index = 0;
	long wordIndex = 0;

        for (; index < totalLength; index += 4)
        {
            // The lowest-addressed byte becomes the least significant, so the bytes 01 02 03 04
            // give 0x04030201.
            words[wordIndex] = padded[index] +
                ((uint) padded[index + 1] << 8) +
                ((uint) padded[index + 2] << 16) +
                ((uint) padded[index + 3] << 24);
            wordIndex ++;
        }
        return words;
    }

    /// <summary>
    /// For each 16-word block it copies the state and runs four rounds of 16 steps, then adds the
    /// result back into the state. It returns a fresh array holding the final four state words.
    /// </summary>
    private static uint[] Transform(uint[] x)
    {
        uint a, b, c, d;
        for (int i = 0; i < x.Length; i += 16)
        {
            a = stateA;
            b = stateB;
            c = stateC;
            d = stateD;
            // Round one reads the words in order 0 to 15, with shifts 7, 12, 17 and 22.
            StepFF(ref a, b, c, d, x[i + 0], S11, 3614090360); // 1
            StepFF(ref d, a, b, c, x[i + 1], S12, 3905402710); // 2
            StepFF(ref c, d, a, b, x[i + 2], S13, 0x242070db); // 3
            StepFF(ref b, c, d, a, x[i + 3], S14, 3250441966); // 4
            StepFF(ref a, b, c, d, x[i + 4], S11, 4118548399); // 5
            StepFF(ref d, a, b, c, x[i + 5], S12, 1200080426); // 6
            StepFF(ref c, d, a, b, x[i + 6], S13, 2821735955); // 7
            StepFF(ref b, c, d, a, x[i + 7], S14, 4249261313); // 8
            StepFF(ref a, b, c, d, x[i + 8], S11, 1770035416); // 9
            StepFF(ref d, a, b, c, x[i + 9], S12, 2336552879); // 10
            StepFF(ref c, d, a, b, x[i + 10], S13, 4294925233); // 11
            StepFF(ref b, c, d, a, x[i + 11], S14, 2563079659); // 12
            StepFF(ref a, b, c, d, x[i + 12], S11, 1804603682); // 13
            StepFF(ref d, a, b, c, x[i + 13], S12, 4254626195); // 14
            StepFF(ref c, d, a, b, x[i + 14], S13, 2792965006); // 15
            StepFF(ref b, c, d, a, x[i + 15], S14, 1236535329); // 16
            // Round two reads word (1 + 5k) mod 16 at step k, giving 1, 6, 11, 0 and so on.
            StepGG(ref a, b, c, d, x[i + 1], S21, 4129170786); // 17
            StepGG(ref d, a, b, c, x[i + 6], S22, 3225465664); // 18
            StepGG(ref c, d, a, b, x[i + 11], S23, 0x265e5a51); // 19
            StepGG(ref b, c, d, a, x[i + 0], S24, 3921069994); // 20
            StepGG(ref a, b, c, d, x[i + 5], S21, 3593408605); // 21
            StepGG(ref d, a, b, c, x[i + 10], S22, 38016083); // 22
            StepGG(ref c, d, a, b, x[i + 15], S23, 3634488961); // 23
            StepGG(ref b, c, d, a, x[i + 4], S24, 2117975948); // 24
            StepGG(ref a, b, c, d, x[i + 9], S21, 568446438); // 25
            StepGG(ref d, a, b, c, x[i + 14], S22, 3275163606); // 26
            StepGG(ref c, d, a, b, x[i + 3], S23, 4107603335); // 27
            StepGG(ref b, c, d, a, x[i + 8], S24, 1163531501); // 28
            StepGG(ref a, b, c, d, x[i + 13], S21, 2850285829); // 29
            StepGG(ref d, a, b, c, x[i + 2], S22, 4243563512); // 30
            StepGG(ref c, d, a, b, x[i + 7], S23, 1735328473); // 31
            StepGG(ref b, c, d, a, x[i + 12], S24, 2368359562); // 32
            // Round three reads word (5 + 3k) mod 16, giving 5, 8, 11, 14, 1 and so on.
            StepHH(ref a, b, c, d, x[i + 5], S31, 4294588738); // 33
            StepHH(ref d, a, b, c, x[i + 8], S32, 2272392833); // 34
            StepHH(ref c, d, a, b, x[i + 11], S33, 1839030562); // 35
            StepHH(ref b, c, d, a, x[i + 14], S34, 3747513280); // 36
            StepHH(ref a, b, c, d, x[i + 1], S31, 2763975236); // 37
            StepHH(ref d, a, b, c, x[i + 4], S32, 1272893353); // 38
            StepHH(ref c, d, a, b, x[i + 7], S33, 4139469664); // 39
            StepHH(ref b, c, d, a, x[i + 10], S34, 3200236656); // 40
            StepHH(ref a, b, c, d, x[i + 13], S31, 681279174); // 41
            StepHH(ref d, a, b, c, x[i + 0], S32, 3936430074); // 42
            StepHH(ref c, d, a, b, x[i + 3], S33, 3572445317); // 43
            StepHH(ref b, c, d, a, x[i + 6], S34, 76029189); // 44
            StepHH(ref a, b, c, d, x[i + 9], S31, 3654602809); // 45
            StepHH(ref d, a, b, c, x[i + 12], S32, 3873151461); // 46
            StepHH(ref c, d, a, b, x[i + 15], S33, 530742520); // 47
            StepHH(ref b, c, d, a, x[i + 2], S34, 3299628645); // 48
            // Round four reads word 7k mod 16, giving 0, 7, 14, 5, 12 and so on.
            StepII(ref a, b, c, d, x[i + 0], S41, 4096336452); // 49
            StepII(ref d, a, b, c, x[i + 7], S42, 1126891415); // 50
            StepII(ref c, d, a, b, x[i + 14], S43, 2878612391); // 51
            StepII(ref b, c, d, a, x[i + 5], S44, 4237533241); // 52
            StepII(ref a, b, c, d, x[i + 12], S41, 1700485571); // 53
            StepII(ref d, a, b, c, x[i + 3], S42, 2399980690); // 54
            StepII(ref c, d, a, b, x[i + 10], S43, 4293915773); // 55
            StepII(ref b, c, d, a, x[i + 1], S44, 2240044497); // 56
            StepII(ref a, b, c, d, x[i + 8], S41, 1873313359); // 57
            StepII(ref d, a, b, c, x[i + 15], S42, 4264355552); // 58
            StepII(ref c, d, a, b, x[i + 6], S43, 2734768916); // 59
            StepII(ref b, c, d, a, x[i + 13], S44, 3833598234); // 60
            StepII(ref a, b, c, d, x[i + 4], S41, 4149444226); // 61
            StepII(ref d, a, b, c, x[i + 11], S42, 3174756917); // 62
            StepII(ref c, d, a, b, x[i + 2], S43, 718787259); // 63
            StepII(ref b, c, d, a, x[i + 9], S44, 3951481745); // 64
            // Adding the block result back into the chaining state wraps modulo 2^32.
            stateA += a;
            stateB += b;
            stateC += c;
            stateD += d;
        }
        uint[] Arr = new uint[4];
        Arr[0] = stateA;
        Arr[1] = stateB;
        Arr[2] = stateC;
        Arr[3] = stateD;
        return Arr;
    }
    
    /// <summary>
    /// Returns 16 bytes, writing each state word least significant byte first. Empty input still
    /// pads to one 64-byte block.
    /// </summary>
    public static byte[] ComputeHash(byte[] data)
    {
        Initialize();
        uint[] words = PadMessage(data);

        uint[] state = Transform(words);

        byte[] digest = new byte[state.Length * 4];
	
        for (int i = 0, j = 0; i < state.Length; i++, j += 4)
        {
            digest[j] = (byte)(state[i] & 0xFF);
            digest[j + 1] = (byte)((state[i] >> 8) & 0xFF);
            digest[j + 2] = (byte)((state[i] >> 16) & 0xFF);
            digest[j + 3] = (byte)((state[i] >> 24) & 0xFF);
        }
        return digest;
    }
    
    /// <summary>
    /// The hex is uppercase, two characters per byte, so 32 characters. The output is prefix[i],
    /// hex[i], suffix[i] for i from 0 to 3, then hex from index 4 on. With prefix "ADGJ", suffix
    /// "CFIL" and hex beginning "0123", it starts "A0CD1FG2IJ3L", for 40 characters in all. Prefix
    /// and suffix each need at least four characters, or this throws.
    /// </summary>
    public static string InterleaveHex(byte[] hash, string prefix, string suffix)
    {
        string hex = "";
        byte value = 0;
	int i = 0;

        for (i = 0; i < hash.Length; i++)
        {
            value = hash[i];
            hex += value.ToString("X2");
        }
        
        string result = "";
        
        for (i = 0; i < 4; i++) 
        {
            result += prefix[i] ;
            result += hex[i] ;
            result += suffix[i] ;
        }
        
        result += hex.Substring(4);
        
        return result;
    }

    /// <summary>
    /// Each char is cast to a byte, which keeps only its low 8 bits. U+00E9 becomes 0xE9, while
    /// U+0100 becomes 0x00.
    /// </summary>
    public static string ComputeEncodedHash(string text, string prefix, string suffix)
    {
	int i = 0;
        char[] chars = text.ToCharArray();
        byte[] bytes = new byte[chars.Length];
        
        for (i = 0; i < chars.Length; i++)
        {
            bytes[i] = (byte)chars[i];
        }

        byte[] hash = ComputeHash(bytes);
        
        return InterleaveHex(hash, prefix, suffix);
    }

    public static void ValidateProduct() 
    {
        if (ConversionSettings.IsValidKey) 
        {
            LicenseState.LicenseStatus = CompareResult.After;
            return;
        }

        try
        {
            string source = "";
            // The fields are joined with "-" in this order: Title, KeyPrefix, ModeTag, Subtitle,
            // Vendor, KeySuffix, Description. Changing the order or a separator changes the hash.
            source +=  LicenseState.Title + "-" + ConversionSettings.KeyPrefix + "-" + ConversionSettings.ModeTag;
            source += "-" + LicenseState.Subtitle + "-" + LicenseState.Vendor + "-";
            source += ConversionSettings.KeySuffix + "-" + LicenseState.Description;
            string hash = ComputeEncodedHash(source, ConversionSettings.KeyPrefix, ConversionSettings.KeySuffix);
            
            if (hash == LicenseState.Copyright)
            {
                LicenseState.LicenseStatus = CompareResult.Same;
                PageProcessor.DebugMode = true;
            }
            else
            {
                LicenseState.LicenseStatus = CompareResult.After;
                PageProcessor.DebugMode = false;
            }
        }
        catch
        {
            // Any exception, such as too-short key fragments in InterleaveHex, leads to the same
            // state as a mismatch.
            LicenseState.LicenseStatus = CompareResult.After;
            PageProcessor.DebugMode = false;
        }
    }
}
