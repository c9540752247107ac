/*
 * Keeps volume and save progress for the player, storing them as a fixed binary layout in the
 * application's isolated storage file. SaveSettings and LoadSettings wrap Serialize and
 * Deserialize, which must keep the same field order. It also builds a short letter code from a
 * player name and a game name.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace MarbleArena
{
    public class Settings
    {
        public static string SettingFile = "settings.cfg";
        private int CurrentVersion = 0;

        public float MusicVolume = 0.5f;
        public float SFXVolume = 1.0f;
        public int HighestLevel = 1;
        public int SaveLevel = 0;
        public int SaveRetries = 0;
        public int SaveTime = 0;

        public int CompletionRetries = StarterGame.MaxTries;

        public uint Serialize(BinaryWriter PacketWriter)
        {
            // The version is written first so that Deserialize can reject a file with a different
            // layout before reading anything else.
            PacketWriter.Write(CurrentVersion);
            PacketWriter.Write(MusicVolume);
            PacketWriter.Write(SFXVolume);
            PacketWriter.Write(HighestLevel);
            PacketWriter.Write(SaveLevel);
            PacketWriter.Write(SaveRetries);
            PacketWriter.Write(SaveTime);
            PacketWriter.Write(CompletionRetries);
            {
                int i = 0;
                PacketWriter.Write(i);
                PacketWriter.Write(i);
                PacketWriter.Write(i);
            }
            return 0;
        }

        public uint Deserialize(BinaryReader PacketReader)
        {
            int i;

            i = PacketReader.ReadInt32();
            if (i != CurrentVersion)
            {
                // On a mismatch every field keeps its current value and 1 is returned; 0 means all
                // fields were read.
                return 1;
            }
            this.MusicVolume = PacketReader.ReadSingle();
            this.SFXVolume = PacketReader.ReadSingle();
            this.HighestLevel = PacketReader.ReadInt32();
            this.SaveLevel = PacketReader.ReadInt32();
            this.SaveRetries = PacketReader.ReadInt32();
            this.SaveTime = PacketReader.ReadInt32();
            this.CompletionRetries = PacketReader.ReadInt32();
            return 0;
        }


        public bool LoadSettings()
        {
            try
            {
                using (IsolatedStorageFile isf = GetStore())
                {
                    using (Stream fStream = isf.OpenFile(SettingFile, FileMode.Open))
                    {
                        BinaryReader pReader = new BinaryReader(fStream);
                        // The return value is ignored, so true means only that the file opened and
                        // was read without an exception; a missing file lands in the catch and
                        // yields false.
                        Deserialize(pReader);
                        fStream.Close();
                    }
                }

            }
            catch (Exception E)
            {
                return false;
            }

            return true;
        }

        IsolatedStorageFile GetStore()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }
        public bool SaveSettings()
        {
            try
            {

                using (IsolatedStorageFile isf = GetStore())
                {
                    // FileMode.Create replaces any existing file.
                    using (Stream fStream = isf.OpenFile(SettingFile, FileMode.Create))
                    {
                        BinaryWriter pWriter = new BinaryWriter(fStream);
                        this.Serialize(pWriter);
                    }
                }
            }
            catch (Exception E)
            {
                return false;
            }

            return true;
        }
        public string GetElsalioCode(string Player, string Game)
        {
            string s = "PA_" + Player + Game + "_Games";
            // Each char is cast to a byte, keeping only its low eight bits.
            char[] CharArray = s.ToCharArray();
            byte[] Bytes = new byte[CharArray.Length];
            for (int i = 0; i < CharArray.Length; i++)
                Bytes[i] = (byte)CharArray[i];
            // The Adler-32 of the bytes seeds Random, so the same Player and Game strings give the
            // same number.
            int i2 = new Random(MiscUtil.Checksum.Adler32.ComputeChecksum(1, Bytes)).Next();

            return IntToString(i2);
        }
        string IntToString(int Val)
        {
            string s = "";
            for (int i = 0; i < 8; i++)
            {
                // Each nibble maps to a letter from a to p, lowest nibble first; the modulo 26
                // never changes a value below 16. For example, 0x1F gives "pbaaaaaa".
                s += (char)(((Val & 15) % 26) + 97);
                Val = Val >> 4;
            }
            return s;
        }

    }
}
