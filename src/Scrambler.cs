/// <summary>
/// Обратимо шифрует массив байтов на месте, используя три байта ключа и длину массива.
/// Повторный вызов с тем же ключом возвращает исходные данные.
/// </summary>
internal static class Scrambler
{
    /// <summary>
    /// Шифрует или расшифровывает массив data, используя key в качестве ключа, и возвращает тот же массив.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public static byte[] Scramble(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;

        // The array length is mixed into the starting state, so the same key scrambles arrays of
        // different lengths differently.
        byte chain = (byte)(length + 11 ^ keyByte + 7);

        uint state = ((uint)key[0] | (uint)key[2] << 8) + ((uint)chain << 3);
        ushort randomBits = 0;

        // A new generator value is drawn every second byte and its two bytes are used in turn, low
        // byte first.
        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                state = state * 214013 + 2531011;
                randomBits = (ushort)(state >> 16);
            }

            byte randomByte = (byte)randomBits;
            randomBits >>= 8;

            byte inputByte = data[i];
            data[i] ^= (byte)(keyByte ^ (byte)(chain + 3) ^ randomByte);
            // Chaining uses the byte's value before and after this call together, which is the
            // same in both directions, so a second call with the same key undoes the first.
            chain = (byte)(inputByte ^ data[i]);
        }

        return data;
    }
}
