/*
 * Mutable value type bundling template bytes, a Bitmap, numDedo and idsPessoa.
 */
using System;
using System.Drawing;

namespace UCBioBSP.Cama
{
    public struct Templates
    {
        public byte[] Template;
        public Bitmap Imagem;
        public int numDedo;
        public UInt32[] idsPessoa;
    }
}
