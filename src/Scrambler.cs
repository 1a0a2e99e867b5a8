/// <summary>
/// Обратимо шифрует массив байтов на месте, используя три байта ключа и длину массива.
/// Повторный вызов с тем же ключом возвращает исходные данные.
/// </summary>
internal static class Scrambler
{
    /// <summary>
    /// Шифрует или расшифровывает массив used, используя crtKey в качестве ключа, и возвращает тот же массив.
    /// </summary>
    /// <param name="crtKey"></param>
    /// <param name="used"></param>
    /// <returns></returns>
    public static byte[] Scramble(byte[] crtKey, byte[] used)
    {
        byte keyHeadBytef = crtKey[1];
        int pass = used.Length;

        // The array length is mixed into the starting state, so the same key scrambles arrays of
        // different lengths differently.
        byte nextPassLength = (byte)(pass + 11 ^ keyHeadBytef + 7);

        uint m = ((uint)crtKey[0] | (uint)crtKey[2] << 8) + ((uint)nextPassLength << 3);
        ushort nextKeyEvenShiftByte = 0;

        // A new generator value is drawn every second byte and its two bytes are used in turn, low
        // byte first.
        for (int i = 0; i < pass; i++)
        {
            if ((i & 1) == 0)
            {
                m = m * 214013 + 2531011;
                nextKeyEvenShiftByte = (ushort)(m >> 16);
            }

            byte nextKeyShiftByte = (byte)nextKeyEvenShiftByte;
            nextKeyEvenShiftByte >>= 8;

            byte prevUsedByte = used[i];
            used[i] ^= (byte)(keyHeadBytef ^ (byte)(nextPassLength + 3) ^ nextKeyShiftByte);
            // Chaining uses the byte's value before and after this call together, which is the
            // same in both directions, so a second call with the same key undoes the first.
            nextPassLength = (byte)(prevUsedByte ^ used[i]);
        }

        return used;
    }
}
