/*
 * Serves a fixed set of 374 strings by index. Each string is stored as a run of UTF-8 bytes inside
 * one shared array and is turned into a string only on first request. Every CachedTextN accessor
 * checks slot N of StringCache; while that slot is still null, it calls DecodeAndCache with its
 * own hard-coded offset and byte length, which decodes the run and fills the slot so later calls
 * return the stored string. The runs sit end to end: entry 0 starts at byte 0, each following
 * entry starts where the previous one ends, and entry 373 ends just before byte 11913. Both static
 * arrays must be assigned before the first accessor call.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace App.Text
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes for all entries back to back. It must contain at least 11913
        /// bytes, the end of the last range (11870 + 43), or decoding a late entry throws
        /// ArgumentOutOfRangeException. Assigning a new array does not clear strings already cached
        /// from the old one, so those slots keep returning the earlier text until StringCache
        /// itself is replaced or cleared.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// Has one slot per accessor, so it needs at least 374 elements (indices 0 to 373); a
        /// shorter array makes the higher accessors throw IndexOutOfRangeException before any
        /// decoding. A null slot means the entry is not yet decoded. A non-null slot is returned as
        /// is without reading EncodedBytes, so a string placed here directly is served instead of
        /// the decoded one.
        /// </summary>
        internal static string[] StringCache;

        /// <summary>
        /// Decodes one byte range and stores the result in the given slot. Index, offset and length
        /// come from the accessors below, and each accessor pairs its own index with its own fixed
        /// range. The method does no range checking itself; it leaves bad input to the library call
        /// and the array indexer, which throw.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            // Length counts bytes, not characters, so an entry holding multibyte characters yields
            // a string shorter than its byte length. Encoding.UTF8 uses a replacement fallback, so
            // bytes that are not valid UTF-8 come back as U+FFFD characters rather than raising an
            // exception. GetString throws ArgumentNullException if EncodedBytes is null and
            // ArgumentOutOfRangeException if offset plus length runs past its end.
            string text = Encoding.UTF8.GetString(EncodedBytes, offset, length);
            // Storing the string before returning it is what sends the next call down the cached
            // branch. GetString never returns null, so after this write the accessor's ?? test no
            // longer calls here for this index. If two threads reach this line for the same index
            // at once, each decodes and writes, and the later write replaces the earlier one with
            // a string built from the same bytes.
            StringCache[index] = text;
            // Returns the new string itself, so the first caller gets the same instance that now
            // sits in the slot and later callers will receive.
            return text;
        }

        /// <summary>
        /// Entry 0 covers bytes 0 through 50 (offset 0, length 51). The ?? operator calls
        /// DecodeAndCache only while slot 0 is null, so the decode runs once and each later call is
        /// a single array read. If StringCache is still null here, the indexer throws
        /// NullReferenceException before anything is decoded.
        /// </summary>
        public static string CachedText0() => StringCache[0] ?? DecodeAndCache(0, 0, 51);
        /// <summary>
        /// Offset 51 equals the previous offset 0 plus its length 51. Every accessor below follows
        /// the same rule, so changing one entry's length means shifting the offset of every entry
        /// after it, or ranges will overlap or leave gaps.
        /// </summary>
        public static string CachedText1() => StringCache[1] ?? DecodeAndCache(1, 51, 5);
        /// <summary>
        /// Entry 2 starts at 56 = 51 + 5 and takes 24 bytes, so entry 3 starts at 80.
        /// </summary>
        public static string CachedText2() => StringCache[2] ?? DecodeAndCache(2, 56, 24);
        public static string CachedText3() => StringCache[3] ?? DecodeAndCache(3, 80, 34);
        public static string CachedText4() => StringCache[4] ?? DecodeAndCache(4, 114, 19);
        public static string CachedText5() => StringCache[5] ?? DecodeAndCache(5, 133, 23);
        public static string CachedText6() => StringCache[6] ?? DecodeAndCache(6, 156, 33);
        public static string CachedText7() => StringCache[7] ?? DecodeAndCache(7, 189, 24);
        /// <summary>
        /// Entry 8 reads 49 bytes from offset 213, that is bytes 213 through 261. Entry 9 then
        /// starts at 262 and takes 10 bytes.
        /// </summary>
        public static string CachedText8() => StringCache[8] ?? DecodeAndCache(8, 213, 49);
        public static string CachedText9() => StringCache[9] ?? DecodeAndCache(9, 262, 10);
        /// <summary>
        /// Entry 10 spans 106 bytes, 272 through 377, and entry 11 begins at 378 = 272 + 106.
        /// </summary>
        public static string CachedText10() => StringCache[10] ?? DecodeAndCache(10, 272, 106);
        public static string CachedText11() => StringCache[11] ?? DecodeAndCache(11, 378, 28);
        public static string CachedText12() => StringCache[12] ?? DecodeAndCache(12, 406, 78);
        public static string CachedText13() => StringCache[13] ?? DecodeAndCache(13, 484, 36);
        public static string CachedText14() => StringCache[14] ?? DecodeAndCache(14, 520, 27);
        public static string CachedText15() => StringCache[15] ?? DecodeAndCache(15, 547, 32);
        public static string CachedText16() => StringCache[16] ?? DecodeAndCache(16, 579, 41);
        public static string CachedText17() => StringCache[17] ?? DecodeAndCache(17, 620, 47);
        public static string CachedText18() => StringCache[18] ?? DecodeAndCache(18, 667, 17);
        public static string CachedText19() => StringCache[19] ?? DecodeAndCache(19, 684, 19);
        /// <summary>
        /// Entries 20, 21 and 22 each take 12 bytes, at offsets 703, 715 and 727, and entry 23
        /// starts at 739. Equal byte lengths do not make the decoded strings equal in content or in
        /// character count.
        /// </summary>
        public static string CachedText20() => StringCache[20] ?? DecodeAndCache(20, 703, 12);
        public static string CachedText21() => StringCache[21] ?? DecodeAndCache(21, 715, 12);
        public static string CachedText22() => StringCache[22] ?? DecodeAndCache(22, 727, 12);
        public static string CachedText23() => StringCache[23] ?? DecodeAndCache(23, 739, 16);
        public static string CachedText24() => StringCache[24] ?? DecodeAndCache(24, 755, 17);
        public static string CachedText25() => StringCache[25] ?? DecodeAndCache(25, 772, 22);
        public static string CachedText26() => StringCache[26] ?? DecodeAndCache(26, 794, 23);
        public static string CachedText27() => StringCache[27] ?? DecodeAndCache(27, 817, 12);
        public static string CachedText28() => StringCache[28] ?? DecodeAndCache(28, 829, 20);
        public static string CachedText29() => StringCache[29] ?? DecodeAndCache(29, 849, 16);
        public static string CachedText30() => StringCache[30] ?? DecodeAndCache(30, 865, 14);
        public static string CachedText31() => StringCache[31] ?? DecodeAndCache(31, 879, 13);
        public static string CachedText32() => StringCache[32] ?? DecodeAndCache(32, 892, 13);
        /// <summary>
        /// Entry 33 is 6 bytes at offset 905, so entry 34 starts at 911.
        /// </summary>
        public static string CachedText33() => StringCache[33] ?? DecodeAndCache(33, 905, 6);
        public static string CachedText34() => StringCache[34] ?? DecodeAndCache(34, 911, 23);
        /// <summary>
        /// Entry 35 has the largest byte length in the table, 142, covering bytes 934 through 1075;
        /// entry 36 starts at 1076 = 934 + 142.
        /// </summary>
        public static string CachedText35() => StringCache[35] ?? DecodeAndCache(35, 934, 142);
        public static string CachedText36() => StringCache[36] ?? DecodeAndCache(36, 1076, 7);
        public static string CachedText37() => StringCache[37] ?? DecodeAndCache(37, 1083, 28);
        public static string CachedText38() => StringCache[38] ?? DecodeAndCache(38, 1111, 73);
        public static string CachedText39() => StringCache[39] ?? DecodeAndCache(39, 1184, 24);
        public static string CachedText40() => StringCache[40] ?? DecodeAndCache(40, 1208, 69);
        public static string CachedText41() => StringCache[41] ?? DecodeAndCache(41, 1277, 31);
        public static string CachedText42() => StringCache[42] ?? DecodeAndCache(42, 1308, 76);
        public static string CachedText43() => StringCache[43] ?? DecodeAndCache(43, 1384, 22);
        public static string CachedText44() => StringCache[44] ?? DecodeAndCache(44, 1406, 68);
        public static string CachedText45() => StringCache[45] ?? DecodeAndCache(45, 1474, 31);
        /// <summary>
        /// Entry 46 takes 108 bytes from 1505, ending at 1612. Entries 62 and 66 below use the same
        /// length, and no other entry is longer except entry 35.
        /// </summary>
        public static string CachedText46() => StringCache[46] ?? DecodeAndCache(46, 1505, 108);
        public static string CachedText47() => StringCache[47] ?? DecodeAndCache(47, 1613, 32);
        public static string CachedText48() => StringCache[48] ?? DecodeAndCache(48, 1645, 102);
        public static string CachedText49() => StringCache[49] ?? DecodeAndCache(49, 1747, 28);
        /// <summary>
        /// Entry 50 reads 98 bytes from 1775, so entry 51 starts at 1873.
        /// </summary>
        public static string CachedText50() => StringCache[50] ?? DecodeAndCache(50, 1775, 98);
        public static string CachedText51() => StringCache[51] ?? DecodeAndCache(51, 1873, 32);
        public static string CachedText52() => StringCache[52] ?? DecodeAndCache(52, 1905, 81);
        public static string CachedText53() => StringCache[53] ?? DecodeAndCache(53, 1986, 28);
        public static string CachedText54() => StringCache[54] ?? DecodeAndCache(54, 2014, 77);
        public static string CachedText55() => StringCache[55] ?? DecodeAndCache(55, 2091, 29);
        public static string CachedText56() => StringCache[56] ?? DecodeAndCache(56, 2120, 101);
        public static string CachedText57() => StringCache[57] ?? DecodeAndCache(57, 2221, 33);
        public static string CachedText58() => StringCache[58] ?? DecodeAndCache(58, 2254, 104);
        public static string CachedText59() => StringCache[59] ?? DecodeAndCache(59, 2358, 29);
        /// <summary>
        /// Entry 60 covers exactly 100 bytes, 2387 through 2486.
        /// </summary>
        public static string CachedText60() => StringCache[60] ?? DecodeAndCache(60, 2387, 100);
        public static string CachedText61() => StringCache[61] ?? DecodeAndCache(61, 2487, 27);
        public static string CachedText62() => StringCache[62] ?? DecodeAndCache(62, 2514, 108);
        public static string CachedText63() => StringCache[63] ?? DecodeAndCache(63, 2622, 23);
        public static string CachedText64() => StringCache[64] ?? DecodeAndCache(64, 2645, 105);
        public static string CachedText65() => StringCache[65] ?? DecodeAndCache(65, 2750, 18);
        public static string CachedText66() => StringCache[66] ?? DecodeAndCache(66, 2768, 108);
        public static string CachedText67() => StringCache[67] ?? DecodeAndCache(67, 2876, 25);
        /// <summary>
        /// Entry 68 spans 84 bytes from 2901, ending at 2984. The short entries 69 and 70 follow at
        /// 2985 (5 bytes) and 2990 (9 bytes).
        /// </summary>
        public static string CachedText68() => StringCache[68] ?? DecodeAndCache(68, 2901, 84);
        public static string CachedText69() => StringCache[69] ?? DecodeAndCache(69, 2985, 5);
        public static string CachedText70() => StringCache[70] ?? DecodeAndCache(70, 2990, 9);
        public static string CachedText71() => StringCache[71] ?? DecodeAndCache(71, 2999, 54);
        public static string CachedText72() => StringCache[72] ?? DecodeAndCache(72, 3053, 20);
        public static string CachedText73() => StringCache[73] ?? DecodeAndCache(73, 3073, 28);
        /// <summary>
        /// A one-byte range decodes to a single character: the character itself when the byte is
        /// below 0x80, and U+FFFD otherwise, because no multibyte UTF-8 sequence fits in one byte.
        /// Entry 74 is the byte at 3101.
        /// </summary>
        public static string CachedText74() => StringCache[74] ?? DecodeAndCache(74, 3101, 1);
        /// <summary>
        /// Entry 75 is the single byte at 3102, directly after entry 74, and entry 76 starts at
        /// 3103.
        /// </summary>
        public static string CachedText75() => StringCache[75] ?? DecodeAndCache(75, 3102, 1);
        public static string CachedText76() => StringCache[76] ?? DecodeAndCache(76, 3103, 11);
        public static string CachedText77() => StringCache[77] ?? DecodeAndCache(77, 3114, 49);
        public static string CachedText78() => StringCache[78] ?? DecodeAndCache(78, 3163, 25);
        /// <summary>
        /// Entry 79 takes 97 bytes from 3188, so entry 80 starts at 3285.
        /// </summary>
        public static string CachedText79() => StringCache[79] ?? DecodeAndCache(79, 3188, 97);
        public static string CachedText80() => StringCache[80] ?? DecodeAndCache(80, 3285, 59);
        public static string CachedText81() => StringCache[81] ?? DecodeAndCache(81, 3344, 53);
        public static string CachedText82() => StringCache[82] ?? DecodeAndCache(82, 3397, 34);
        public static string CachedText83() => StringCache[83] ?? DecodeAndCache(83, 3431, 12);
        /// <summary>
        /// Entry 84 is another one-byte entry, at 3443, and entry 85 begins at 3444.
        /// </summary>
        public static string CachedText84() => StringCache[84] ?? DecodeAndCache(84, 3443, 1);
        public static string CachedText85() => StringCache[85] ?? DecodeAndCache(85, 3444, 87);
        public static string CachedText86() => StringCache[86] ?? DecodeAndCache(86, 3531, 10);
        public static string CachedText87() => StringCache[87] ?? DecodeAndCache(87, 3541, 22);
        public static string CachedText88() => StringCache[88] ?? DecodeAndCache(88, 3563, 71);
        public static string CachedText89() => StringCache[89] ?? DecodeAndCache(89, 3634, 57);
        public static string CachedText90() => StringCache[90] ?? DecodeAndCache(90, 3691, 76);
        public static string CachedText91() => StringCache[91] ?? DecodeAndCache(91, 3767, 11);
        public static string CachedText92() => StringCache[92] ?? DecodeAndCache(92, 3778, 21);
        /// <summary>
        /// Entry 93 is 4 bytes at 3799. Four bytes can hold between one and four characters,
        /// depending on how many bytes each UTF-8 sequence uses.
        /// </summary>
        public static string CachedText93() => StringCache[93] ?? DecodeAndCache(93, 3799, 4);
        public static string CachedText94() => StringCache[94] ?? DecodeAndCache(94, 3803, 15);
        public static string CachedText95() => StringCache[95] ?? DecodeAndCache(95, 3818, 34);
        public static string CachedText96() => StringCache[96] ?? DecodeAndCache(96, 3852, 5);
        public static string CachedText97() => StringCache[97] ?? DecodeAndCache(97, 3857, 16);
        public static string CachedText98() => StringCache[98] ?? DecodeAndCache(98, 3873, 35);
        public static string CachedText99() => StringCache[99] ?? DecodeAndCache(99, 3908, 6);
        public static string CachedText100() => StringCache[100] ?? DecodeAndCache(100, 3914, 17);
        public static string CachedText101() => StringCache[101] ?? DecodeAndCache(101, 3931, 36);
        /// <summary>
        /// Entries 102 to 104 have lengths 4, 15 and 34, and entries 105 to 107 repeat the same
        /// three lengths at 4020, 4024 and 4039. Each group is still decoded and cached separately
        /// under its own index.
        /// </summary>
        public static string CachedText102() => StringCache[102] ?? DecodeAndCache(102, 3967, 4);
        public static string CachedText103() => StringCache[103] ?? DecodeAndCache(103, 3971, 15);
        public static string CachedText104() => StringCache[104] ?? DecodeAndCache(104, 3986, 34);
        public static string CachedText105() => StringCache[105] ?? DecodeAndCache(105, 4020, 4);
        public static string CachedText106() => StringCache[106] ?? DecodeAndCache(106, 4024, 15);
        public static string CachedText107() => StringCache[107] ?? DecodeAndCache(107, 4039, 34);
        public static string CachedText108() => StringCache[108] ?? DecodeAndCache(108, 4073, 6);
        public static string CachedText109() => StringCache[109] ?? DecodeAndCache(109, 4079, 17);
        /// <summary>
        /// Entry 110 starts at offset 4096 and takes 36 bytes, so entry 111 starts at 4132.
        /// </summary>
        public static string CachedText110() => StringCache[110] ?? DecodeAndCache(110, 4096, 36);
        public static string CachedText111() => StringCache[111] ?? DecodeAndCache(111, 4132, 7);
        public static string CachedText112() => StringCache[112] ?? DecodeAndCache(112, 4139, 18);
        public static string CachedText113() => StringCache[113] ?? DecodeAndCache(113, 4157, 37);
        public static string CachedText114() => StringCache[114] ?? DecodeAndCache(114, 4194, 6);
        public static string CachedText115() => StringCache[115] ?? DecodeAndCache(115, 4200, 17);
        public static string CachedText116() => StringCache[116] ?? DecodeAndCache(116, 4217, 36);
        public static string CachedText117() => StringCache[117] ?? DecodeAndCache(117, 4253, 5);
        public static string CachedText118() => StringCache[118] ?? DecodeAndCache(118, 4258, 22);
        public static string CachedText119() => StringCache[119] ?? DecodeAndCache(119, 4280, 40);
        public static string CachedText120() => StringCache[120] ?? DecodeAndCache(120, 4320, 33);
        public static string CachedText121() => StringCache[121] ?? DecodeAndCache(121, 4353, 44);
        public static string CachedText122() => StringCache[122] ?? DecodeAndCache(122, 4397, 39);
        public static string CachedText123() => StringCache[123] ?? DecodeAndCache(123, 4436, 38);
        public static string CachedText124() => StringCache[124] ?? DecodeAndCache(124, 4474, 34);
        public static string CachedText125() => StringCache[125] ?? DecodeAndCache(125, 4508, 34);
        public static string CachedText126() => StringCache[126] ?? DecodeAndCache(126, 4542, 34);
        public static string CachedText127() => StringCache[127] ?? DecodeAndCache(127, 4576, 35);
        /// <summary>
        /// Entry 128 is the single byte at 4611, between entry 127 (ending at 4610) and entry 129
        /// (starting at 4612).
        /// </summary>
        public static string CachedText128() => StringCache[128] ?? DecodeAndCache(128, 4611, 1);
        /// <summary>
        /// Entries 129 and 130 both take 52 bytes, at 4612 and 4664, and entry 131 starts at 4716.
        /// </summary>
        public static string CachedText129() => StringCache[129] ?? DecodeAndCache(129, 4612, 52);
        public static string CachedText130() => StringCache[130] ?? DecodeAndCache(130, 4664, 52);
        public static string CachedText131() => StringCache[131] ?? DecodeAndCache(131, 4716, 9);
        public static string CachedText132() => StringCache[132] ?? DecodeAndCache(132, 4725, 62);
        public static string CachedText133() => StringCache[133] ?? DecodeAndCache(133, 4787, 1);
        public static string CachedText134() => StringCache[134] ?? DecodeAndCache(134, 4788, 16);
        public static string CachedText135() => StringCache[135] ?? DecodeAndCache(135, 4804, 12);
        /// <summary>
        /// Entries 136 through 139 each take 11 bytes, at 4816, 4827, 4838 and 4849, and entry 140
        /// starts at 4860.
        /// </summary>
        public static string CachedText136() => StringCache[136] ?? DecodeAndCache(136, 4816, 11);
        public static string CachedText137() => StringCache[137] ?? DecodeAndCache(137, 4827, 11);
        public static string CachedText138() => StringCache[138] ?? DecodeAndCache(138, 4838, 11);
        public static string CachedText139() => StringCache[139] ?? DecodeAndCache(139, 4849, 11);
        public static string CachedText140() => StringCache[140] ?? DecodeAndCache(140, 4860, 17);
        public static string CachedText141() => StringCache[141] ?? DecodeAndCache(141, 4877, 18);
        public static string CachedText142() => StringCache[142] ?? DecodeAndCache(142, 4895, 16);
        public static string CachedText143() => StringCache[143] ?? DecodeAndCache(143, 4911, 16);
        public static string CachedText144() => StringCache[144] ?? DecodeAndCache(144, 4927, 16);
        public static string CachedText145() => StringCache[145] ?? DecodeAndCache(145, 4943, 18);
        public static string CachedText146() => StringCache[146] ?? DecodeAndCache(146, 4961, 19);
        public static string CachedText147() => StringCache[147] ?? DecodeAndCache(147, 4980, 18);
        public static string CachedText148() => StringCache[148] ?? DecodeAndCache(148, 4998, 22);
        public static string CachedText149() => StringCache[149] ?? DecodeAndCache(149, 5020, 15);
        public static string CachedText150() => StringCache[150] ?? DecodeAndCache(150, 5035, 16);
        public static string CachedText151() => StringCache[151] ?? DecodeAndCache(151, 5051, 12);
        public static string CachedText152() => StringCache[152] ?? DecodeAndCache(152, 5063, 41);
        public static string CachedText153() => StringCache[153] ?? DecodeAndCache(153, 5104, 58);
        /// <summary>
        /// Entry 154 is 2 bytes at 5162. Valid input here decodes to either two one-byte characters
        /// or one two-byte character, so the string's Length is 1 or 2.
        /// </summary>
        public static string CachedText154() => StringCache[154] ?? DecodeAndCache(154, 5162, 2);
        public static string CachedText155() => StringCache[155] ?? DecodeAndCache(155, 5164, 30);
        public static string CachedText156() => StringCache[156] ?? DecodeAndCache(156, 5194, 72);
        public static string CachedText157() => StringCache[157] ?? DecodeAndCache(157, 5266, 14);
        public static string CachedText158() => StringCache[158] ?? DecodeAndCache(158, 5280, 27);
        public static string CachedText159() => StringCache[159] ?? DecodeAndCache(159, 5307, 18);
        public static string CachedText160() => StringCache[160] ?? DecodeAndCache(160, 5325, 12);
        public static string CachedText161() => StringCache[161] ?? DecodeAndCache(161, 5337, 18);
        public static string CachedText162() => StringCache[162] ?? DecodeAndCache(162, 5355, 72);
        public static string CachedText163() => StringCache[163] ?? DecodeAndCache(163, 5427, 14);
        public static string CachedText164() => StringCache[164] ?? DecodeAndCache(164, 5441, 20);
        public static string CachedText165() => StringCache[165] ?? DecodeAndCache(165, 5461, 74);
        public static string CachedText166() => StringCache[166] ?? DecodeAndCache(166, 5535, 10);
        public static string CachedText167() => StringCache[167] ?? DecodeAndCache(167, 5545, 22);
        public static string CachedText168() => StringCache[168] ?? DecodeAndCache(168, 5567, 83);
        public static string CachedText169() => StringCache[169] ?? DecodeAndCache(169, 5650, 12);
        public static string CachedText170() => StringCache[170] ?? DecodeAndCache(170, 5662, 18);
        public static string CachedText171() => StringCache[171] ?? DecodeAndCache(171, 5680, 69);
        public static string CachedText172() => StringCache[172] ?? DecodeAndCache(172, 5749, 12);
        public static string CachedText173() => StringCache[173] ?? DecodeAndCache(173, 5761, 21);
        public static string CachedText174() => StringCache[174] ?? DecodeAndCache(174, 5782, 46);
        public static string CachedText175() => StringCache[175] ?? DecodeAndCache(175, 5828, 60);
        public static string CachedText176() => StringCache[176] ?? DecodeAndCache(176, 5888, 33);
        public static string CachedText177() => StringCache[177] ?? DecodeAndCache(177, 5921, 18);
        public static string CachedText178() => StringCache[178] ?? DecodeAndCache(178, 5939, 29);
        public static string CachedText179() => StringCache[179] ?? DecodeAndCache(179, 5968, 29);
        public static string CachedText180() => StringCache[180] ?? DecodeAndCache(180, 5997, 25);
        public static string CachedText181() => StringCache[181] ?? DecodeAndCache(181, 6022, 21);
        public static string CachedText182() => StringCache[182] ?? DecodeAndCache(182, 6043, 21);
        /// <summary>
        /// Entry 183 is one byte at 6064. Entry 184 takes the next 2 bytes, 6065 and 6066, and
        /// entry 185 starts at 6067.
        /// </summary>
        public static string CachedText183() => StringCache[183] ?? DecodeAndCache(183, 6064, 1);
        public static string CachedText184() => StringCache[184] ?? DecodeAndCache(184, 6065, 2);
        public static string CachedText185() => StringCache[185] ?? DecodeAndCache(185, 6067, 13);
        public static string CachedText186() => StringCache[186] ?? DecodeAndCache(186, 6080, 5);
        public static string CachedText187() => StringCache[187] ?? DecodeAndCache(187, 6085, 4);
        public static string CachedText188() => StringCache[188] ?? DecodeAndCache(188, 6089, 37);
        public static string CachedText189() => StringCache[189] ?? DecodeAndCache(189, 6126, 34);
        public static string CachedText190() => StringCache[190] ?? DecodeAndCache(190, 6160, 14);
        public static string CachedText191() => StringCache[191] ?? DecodeAndCache(191, 6174, 6);
        public static string CachedText192() => StringCache[192] ?? DecodeAndCache(192, 6180, 39);
        public static string CachedText193() => StringCache[193] ?? DecodeAndCache(193, 6219, 38);
        public static string CachedText194() => StringCache[194] ?? DecodeAndCache(194, 6257, 24);
        public static string CachedText195() => StringCache[195] ?? DecodeAndCache(195, 6281, 45);
        public static string CachedText196() => StringCache[196] ?? DecodeAndCache(196, 6326, 42);
        public static string CachedText197() => StringCache[197] ?? DecodeAndCache(197, 6368, 17);
        public static string CachedText198() => StringCache[198] ?? DecodeAndCache(198, 6385, 48);
        public static string CachedText199() => StringCache[199] ?? DecodeAndCache(199, 6433, 41);
        public static string CachedText200() => StringCache[200] ?? DecodeAndCache(200, 6474, 41);
        public static string CachedText201() => StringCache[201] ?? DecodeAndCache(201, 6515, 15);
        /// <summary>
        /// Entry 202 covers the 10 bytes 6530 through 6539.
        /// </summary>
        public static string CachedText202() => StringCache[202] ?? DecodeAndCache(202, 6530, 10);
        public static string CachedText203() => StringCache[203] ?? DecodeAndCache(203, 6540, 38);
        public static string CachedText204() => StringCache[204] ?? DecodeAndCache(204, 6578, 21);
        public static string CachedText205() => StringCache[205] ?? DecodeAndCache(205, 6599, 35);
        public static string CachedText206() => StringCache[206] ?? DecodeAndCache(206, 6634, 40);
        public static string CachedText207() => StringCache[207] ?? DecodeAndCache(207, 6674, 22);
        public static string CachedText208() => StringCache[208] ?? DecodeAndCache(208, 6696, 21);
        public static string CachedText209() => StringCache[209] ?? DecodeAndCache(209, 6717, 31);
        public static string CachedText210() => StringCache[210] ?? DecodeAndCache(210, 6748, 14);
        public static string CachedText211() => StringCache[211] ?? DecodeAndCache(211, 6762, 23);
        public static string CachedText212() => StringCache[212] ?? DecodeAndCache(212, 6785, 31);
        public static string CachedText213() => StringCache[213] ?? DecodeAndCache(213, 6816, 31);
        public static string CachedText214() => StringCache[214] ?? DecodeAndCache(214, 6847, 13);
        public static string CachedText215() => StringCache[215] ?? DecodeAndCache(215, 6860, 17);
        public static string CachedText216() => StringCache[216] ?? DecodeAndCache(216, 6877, 13);
        public static string CachedText217() => StringCache[217] ?? DecodeAndCache(217, 6890, 22);
        public static string CachedText218() => StringCache[218] ?? DecodeAndCache(218, 6912, 11);
        public static string CachedText219() => StringCache[219] ?? DecodeAndCache(219, 6923, 33);
        public static string CachedText220() => StringCache[220] ?? DecodeAndCache(220, 6956, 37);
        public static string CachedText221() => StringCache[221] ?? DecodeAndCache(221, 6993, 37);
        public static string CachedText222() => StringCache[222] ?? DecodeAndCache(222, 7030, 4);
        public static string CachedText223() => StringCache[223] ?? DecodeAndCache(223, 7034, 16);
        public static string CachedText224() => StringCache[224] ?? DecodeAndCache(224, 7050, 23);
        public static string CachedText225() => StringCache[225] ?? DecodeAndCache(225, 7073, 51);
        public static string CachedText226() => StringCache[226] ?? DecodeAndCache(226, 7124, 7);
        public static string CachedText227() => StringCache[227] ?? DecodeAndCache(227, 7131, 48);
        public static string CachedText228() => StringCache[228] ?? DecodeAndCache(228, 7179, 8);
        /// <summary>
        /// Entry 229 is 2 bytes at 7187, and entry 230 starts at 7189.
        /// </summary>
        public static string CachedText229() => StringCache[229] ?? DecodeAndCache(229, 7187, 2);
        public static string CachedText230() => StringCache[230] ?? DecodeAndCache(230, 7189, 18);
        public static string CachedText231() => StringCache[231] ?? DecodeAndCache(231, 7207, 16);
        public static string CachedText232() => StringCache[232] ?? DecodeAndCache(232, 7223, 15);
        public static string CachedText233() => StringCache[233] ?? DecodeAndCache(233, 7238, 22);
        public static string CachedText234() => StringCache[234] ?? DecodeAndCache(234, 7260, 8);
        public static string CachedText235() => StringCache[235] ?? DecodeAndCache(235, 7268, 13);
        public static string CachedText236() => StringCache[236] ?? DecodeAndCache(236, 7281, 12);
        public static string CachedText237() => StringCache[237] ?? DecodeAndCache(237, 7293, 13);
        public static string CachedText238() => StringCache[238] ?? DecodeAndCache(238, 7306, 10);
        public static string CachedText239() => StringCache[239] ?? DecodeAndCache(239, 7316, 15);
        public static string CachedText240() => StringCache[240] ?? DecodeAndCache(240, 7331, 8);
        public static string CachedText241() => StringCache[241] ?? DecodeAndCache(241, 7339, 7);
        public static string CachedText242() => StringCache[242] ?? DecodeAndCache(242, 7346, 16);
        public static string CachedText243() => StringCache[243] ?? DecodeAndCache(243, 7362, 18);
        public static string CachedText244() => StringCache[244] ?? DecodeAndCache(244, 7380, 21);
        public static string CachedText245() => StringCache[245] ?? DecodeAndCache(245, 7401, 16);
        public static string CachedText246() => StringCache[246] ?? DecodeAndCache(246, 7417, 8);
        public static string CachedText247() => StringCache[247] ?? DecodeAndCache(247, 7425, 6);
        /// <summary>
        /// Entry 248 reads 76 bytes from 7431, ending at 7506. Entry 249 takes the next 68, up to
        /// 7574.
        /// </summary>
        public static string CachedText248() => StringCache[248] ?? DecodeAndCache(248, 7431, 76);
        public static string CachedText249() => StringCache[249] ?? DecodeAndCache(249, 7507, 68);
        public static string CachedText250() => StringCache[250] ?? DecodeAndCache(250, 7575, 43);
        public static string CachedText251() => StringCache[251] ?? DecodeAndCache(251, 7618, 8);
        /// <summary>
        /// Entry 252 is the single byte at 7626, and entry 253 starts right after it at 7627.
        /// </summary>
        public static string CachedText252() => StringCache[252] ?? DecodeAndCache(252, 7626, 1);
        public static string CachedText253() => StringCache[253] ?? DecodeAndCache(253, 7627, 74);
        public static string CachedText254() => StringCache[254] ?? DecodeAndCache(254, 7701, 16);
        public static string CachedText255() => StringCache[255] ?? DecodeAndCache(255, 7717, 26);
        public static string CachedText256() => StringCache[256] ?? DecodeAndCache(256, 7743, 36);
        public static string CachedText257() => StringCache[257] ?? DecodeAndCache(257, 7779, 45);
        public static string CachedText258() => StringCache[258] ?? DecodeAndCache(258, 7824, 6);
        public static string CachedText259() => StringCache[259] ?? DecodeAndCache(259, 7830, 5);
        public static string CachedText260() => StringCache[260] ?? DecodeAndCache(260, 7835, 62);
        public static string CachedText261() => StringCache[261] ?? DecodeAndCache(261, 7897, 9);
        public static string CachedText262() => StringCache[262] ?? DecodeAndCache(262, 7906, 70);
        public static string CachedText263() => StringCache[263] ?? DecodeAndCache(263, 7976, 41);
        public static string CachedText264() => StringCache[264] ?? DecodeAndCache(264, 8017, 40);
        public static string CachedText265() => StringCache[265] ?? DecodeAndCache(265, 8057, 41);
        public static string CachedText266() => StringCache[266] ?? DecodeAndCache(266, 8098, 22);
        /// <summary>
        /// Entries 267 through 269 each take 11 bytes, at 8120, 8131 and 8142, and entry 270 starts
        /// at 8153.
        /// </summary>
        public static string CachedText267() => StringCache[267] ?? DecodeAndCache(267, 8120, 11);
        public static string CachedText268() => StringCache[268] ?? DecodeAndCache(268, 8131, 11);
        public static string CachedText269() => StringCache[269] ?? DecodeAndCache(269, 8142, 11);
        public static string CachedText270() => StringCache[270] ?? DecodeAndCache(270, 8153, 18);
        public static string CachedText271() => StringCache[271] ?? DecodeAndCache(271, 8171, 16);
        public static string CachedText272() => StringCache[272] ?? DecodeAndCache(272, 8187, 7);
        public static string CachedText273() => StringCache[273] ?? DecodeAndCache(273, 8194, 15);
        public static string CachedText274() => StringCache[274] ?? DecodeAndCache(274, 8209, 18);
        public static string CachedText275() => StringCache[275] ?? DecodeAndCache(275, 8227, 14);
        public static string CachedText276() => StringCache[276] ?? DecodeAndCache(276, 8241, 18);
        public static string CachedText277() => StringCache[277] ?? DecodeAndCache(277, 8259, 9);
        public static string CachedText278() => StringCache[278] ?? DecodeAndCache(278, 8268, 32);
        public static string CachedText279() => StringCache[279] ?? DecodeAndCache(279, 8300, 33);
        public static string CachedText280() => StringCache[280] ?? DecodeAndCache(280, 8333, 26);
        public static string CachedText281() => StringCache[281] ?? DecodeAndCache(281, 8359, 16);
        public static string CachedText282() => StringCache[282] ?? DecodeAndCache(282, 8375, 6);
        public static string CachedText283() => StringCache[283] ?? DecodeAndCache(283, 8381, 18);
        public static string CachedText284() => StringCache[284] ?? DecodeAndCache(284, 8399, 6);
        public static string CachedText285() => StringCache[285] ?? DecodeAndCache(285, 8405, 11);
        public static string CachedText286() => StringCache[286] ?? DecodeAndCache(286, 8416, 27);
        public static string CachedText287() => StringCache[287] ?? DecodeAndCache(287, 8443, 15);
        public static string CachedText288() => StringCache[288] ?? DecodeAndCache(288, 8458, 17);
        public static string CachedText289() => StringCache[289] ?? DecodeAndCache(289, 8475, 6);
        public static string CachedText290() => StringCache[290] ?? DecodeAndCache(290, 8481, 17);
        /// <summary>
        /// Entry 291 is 3 bytes at 8498, which valid UTF-8 decodes to one, two or three characters.
        /// </summary>
        public static string CachedText291() => StringCache[291] ?? DecodeAndCache(291, 8498, 3);
        public static string CachedText292() => StringCache[292] ?? DecodeAndCache(292, 8501, 7);
        public static string CachedText293() => StringCache[293] ?? DecodeAndCache(293, 8508, 7);
        public static string CachedText294() => StringCache[294] ?? DecodeAndCache(294, 8515, 8);
        public static string CachedText295() => StringCache[295] ?? DecodeAndCache(295, 8523, 14);
        public static string CachedText296() => StringCache[296] ?? DecodeAndCache(296, 8537, 13);
        public static string CachedText297() => StringCache[297] ?? DecodeAndCache(297, 8550, 17);
        public static string CachedText298() => StringCache[298] ?? DecodeAndCache(298, 8567, 8);
        public static string CachedText299() => StringCache[299] ?? DecodeAndCache(299, 8575, 13);
        public static string CachedText300() => StringCache[300] ?? DecodeAndCache(300, 8588, 8);
        public static string CachedText301() => StringCache[301] ?? DecodeAndCache(301, 8596, 6);
        public static string CachedText302() => StringCache[302] ?? DecodeAndCache(302, 8602, 11);
        public static string CachedText303() => StringCache[303] ?? DecodeAndCache(303, 8613, 15);
        /// <summary>
        /// Entry 304 is 2 bytes at 8628, and entry 305 starts at 8630.
        /// </summary>
        public static string CachedText304() => StringCache[304] ?? DecodeAndCache(304, 8628, 2);
        public static string CachedText305() => StringCache[305] ?? DecodeAndCache(305, 8630, 17);
        public static string CachedText306() => StringCache[306] ?? DecodeAndCache(306, 8647, 7);
        public static string CachedText307() => StringCache[307] ?? DecodeAndCache(307, 8654, 12);
        public static string CachedText308() => StringCache[308] ?? DecodeAndCache(308, 8666, 50);
        public static string CachedText309() => StringCache[309] ?? DecodeAndCache(309, 8716, 56);
        public static string CachedText310() => StringCache[310] ?? DecodeAndCache(310, 8772, 66);
        public static string CachedText311() => StringCache[311] ?? DecodeAndCache(311, 8838, 35);
        public static string CachedText312() => StringCache[312] ?? DecodeAndCache(312, 8873, 84);
        public static string CachedText313() => StringCache[313] ?? DecodeAndCache(313, 8957, 6);
        public static string CachedText314() => StringCache[314] ?? DecodeAndCache(314, 8963, 47);
        public static string CachedText315() => StringCache[315] ?? DecodeAndCache(315, 9010, 86);
        public static string CachedText316() => StringCache[316] ?? DecodeAndCache(316, 9096, 49);
        public static string CachedText317() => StringCache[317] ?? DecodeAndCache(317, 9145, 86);
        public static string CachedText318() => StringCache[318] ?? DecodeAndCache(318, 9231, 32);
        public static string CachedText319() => StringCache[319] ?? DecodeAndCache(319, 9263, 33);
        public static string CachedText320() => StringCache[320] ?? DecodeAndCache(320, 9296, 83);
        public static string CachedText321() => StringCache[321] ?? DecodeAndCache(321, 9379, 54);
        public static string CachedText322() => StringCache[322] ?? DecodeAndCache(322, 9433, 80);
        public static string CachedText323() => StringCache[323] ?? DecodeAndCache(323, 9513, 50);
        public static string CachedText324() => StringCache[324] ?? DecodeAndCache(324, 9563, 55);
        /// <summary>
        /// Entry 325 spans 89 bytes from 9618, ending at 9706, and entry 326 starts at 9707.
        /// </summary>
        public static string CachedText325() => StringCache[325] ?? DecodeAndCache(325, 9618, 89);
        public static string CachedText326() => StringCache[326] ?? DecodeAndCache(326, 9707, 18);
        public static string CachedText327() => StringCache[327] ?? DecodeAndCache(327, 9725, 78);
        public static string CachedText328() => StringCache[328] ?? DecodeAndCache(328, 9803, 71);
        public static string CachedText329() => StringCache[329] ?? DecodeAndCache(329, 9874, 71);
        public static string CachedText330() => StringCache[330] ?? DecodeAndCache(330, 9945, 20);
        public static string CachedText331() => StringCache[331] ?? DecodeAndCache(331, 9965, 63);
        /// <summary>
        /// Entry 332 begins past the 10000-byte mark at 10028 and takes 70 bytes. Offsets stay well
        /// within int range, so offset plus length cannot overflow for any entry shown.
        /// </summary>
        public static string CachedText332() => StringCache[332] ?? DecodeAndCache(332, 10028, 70);
        public static string CachedText333() => StringCache[333] ?? DecodeAndCache(333, 10098, 78);
        public static string CachedText334() => StringCache[334] ?? DecodeAndCache(334, 10176, 50);
        public static string CachedText335() => StringCache[335] ?? DecodeAndCache(335, 10226, 42);
        public static string CachedText336() => StringCache[336] ?? DecodeAndCache(336, 10268, 67);
        public static string CachedText337() => StringCache[337] ?? DecodeAndCache(337, 10335, 57);
        public static string CachedText338() => StringCache[338] ?? DecodeAndCache(338, 10392, 84);
        public static string CachedText339() => StringCache[339] ?? DecodeAndCache(339, 10476, 54);
        public static string CachedText340() => StringCache[340] ?? DecodeAndCache(340, 10530, 55);
        public static string CachedText341() => StringCache[341] ?? DecodeAndCache(341, 10585, 37);
        public static string CachedText342() => StringCache[342] ?? DecodeAndCache(342, 10622, 58);
        public static string CachedText343() => StringCache[343] ?? DecodeAndCache(343, 10680, 33);
        public static string CachedText344() => StringCache[344] ?? DecodeAndCache(344, 10713, 85);
        public static string CachedText345() => StringCache[345] ?? DecodeAndCache(345, 10798, 70);
        public static string CachedText346() => StringCache[346] ?? DecodeAndCache(346, 10868, 43);
        public static string CachedText347() => StringCache[347] ?? DecodeAndCache(347, 10911, 66);
        public static string CachedText348() => StringCache[348] ?? DecodeAndCache(348, 10977, 72);
        public static string CachedText349() => StringCache[349] ?? DecodeAndCache(349, 11049, 54);
        public static string CachedText350() => StringCache[350] ?? DecodeAndCache(350, 11103, 8);
        public static string CachedText351() => StringCache[351] ?? DecodeAndCache(351, 11111, 6);
        /// <summary>
        /// Entry 352 is 3 bytes at 11117. The smallest length in the table is 1, so no entry
        /// decodes to an empty string.
        /// </summary>
        public static string CachedText352() => StringCache[352] ?? DecodeAndCache(352, 11117, 3);
        public static string CachedText353() => StringCache[353] ?? DecodeAndCache(353, 11120, 29);
        public static string CachedText354() => StringCache[354] ?? DecodeAndCache(354, 11149, 44);
        public static string CachedText355() => StringCache[355] ?? DecodeAndCache(355, 11193, 77);
        public static string CachedText356() => StringCache[356] ?? DecodeAndCache(356, 11270, 43);
        public static string CachedText357() => StringCache[357] ?? DecodeAndCache(357, 11313, 43);
        public static string CachedText358() => StringCache[358] ?? DecodeAndCache(358, 11356, 73);
        public static string CachedText359() => StringCache[359] ?? DecodeAndCache(359, 11429, 44);
        public static string CachedText360() => StringCache[360] ?? DecodeAndCache(360, 11473, 38);
        public static string CachedText361() => StringCache[361] ?? DecodeAndCache(361, 11511, 50);
        /// <summary>
        /// Entry 362 is the last one-byte entry, at 11561, and entry 363 starts at 11562.
        /// </summary>
        public static string CachedText362() => StringCache[362] ?? DecodeAndCache(362, 11561, 1);
        public static string CachedText363() => StringCache[363] ?? DecodeAndCache(363, 11562, 17);
        public static string CachedText364() => StringCache[364] ?? DecodeAndCache(364, 11579, 17);
        public static string CachedText365() => StringCache[365] ?? DecodeAndCache(365, 11596, 33);
        public static string CachedText366() => StringCache[366] ?? DecodeAndCache(366, 11629, 28);
        public static string CachedText367() => StringCache[367] ?? DecodeAndCache(367, 11657, 21);
        public static string CachedText368() => StringCache[368] ?? DecodeAndCache(368, 11678, 50);
        public static string CachedText369() => StringCache[369] ?? DecodeAndCache(369, 11728, 25);
        public static string CachedText370() => StringCache[370] ?? DecodeAndCache(370, 11753, 18);
        public static string CachedText371() => StringCache[371] ?? DecodeAndCache(371, 11771, 52);
        public static string CachedText372() => StringCache[372] ?? DecodeAndCache(372, 11823, 47);
        /// <summary>
        /// Entry 373 is the last entry: offset 11870, length 43, so it reads bytes 11870 through
        /// 11912. It sets the 11913-byte minimum for EncodedBytes, and slot 373 is the highest
        /// StringCache index used.
        /// </summary>
        public static string CachedText373() => StringCache[373] ?? DecodeAndCache(373, 11870, 43);
    }
}
