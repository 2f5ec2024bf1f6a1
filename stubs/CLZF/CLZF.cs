// Stand-in for the CLZF library: decompresses the standard liblzf format.
using System.Collections.Generic;
using System.IO;

public static class CLZF
{
    public static byte[] Decompress(byte[] input)
    {
        var output = new List<byte>(input.Length * 2);
        int ip = 0;
        while (ip < input.Length)
        {
            int ctrl = input[ip++];
            if (ctrl < 32)
            {
                // Literal run of ctrl + 1 bytes.
                int count = ctrl + 1;
                if (ip + count > input.Length) throw new InvalidDataException("LZF literal run past end of input");
                for (int i = 0; i < count; i++) output.Add(input[ip++]);
            }
            else
            {
                // Back-reference: length (ctrl >> 5) + 2, with 7 meaning an extra length byte.
                int len = ctrl >> 5;
                if (len == 7)
                {
                    if (ip >= input.Length) throw new InvalidDataException("LZF length byte past end of input");
                    len += input[ip++];
                }
                if (ip >= input.Length) throw new InvalidDataException("LZF offset byte past end of input");
                int start = output.Count - (((ctrl & 0x1f) << 8) + input[ip++] + 1);
                if (start < 0) throw new InvalidDataException("LZF back-reference before start of output");
                // Byte by byte, since the copy may overlap what it writes.
                for (int i = 0; i < len + 2; i++) output.Add(output[start + i]);
            }
        }
        return output.ToArray();
    }
}
