/*
 * Exposes the device's native DLL as static C# methods. Each private extern binds one stdcall
 * entry point, and each public method forwards its arguments unchanged and passes the returned
 * status to ThrowException. ThrowException returns for 0 and otherwise throws ArgumentException.
 * Callers therefore see every device failure as ArgumentException and can tell cases apart only by
 * Message. Enum parameters cross as their underlying integer values.
 */
using System;
using System.Runtime.InteropServices;

namespace TUSB_0224ADM_FFT {
    public class TUSB0224ADMDriver {
        /// <summary>
        /// Resolved on the first call rather than at load time, so a missing DLL surfaces as
        /// DllNotFoundException from whichever method runs first; ADM.Connect rethrows it.
        /// </summary>
        private const string DLL_FILE_NAME = "TUSB0224ADM.DLL";

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Connect", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Connect(string SerialNumber);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_DisConnect", CallingConvention = CallingConvention.StdCall)]
        static extern uint _DisConnect(string SerialNumber);

        /// <summary>
        /// Offset and Lsbv must be allocated by the caller; their lengths are not checked here.
        /// </summary>
        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Calib_Val", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Calib_Val(string SerialNumber, Byte Ch, [Out]Int32[] Offset, [Out]double[] Lsbv);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Dio_In", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Dio_In(string SerialNumber, out Byte InData);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Dio_Out", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Dio_Out(string SerialNumber, Byte OutData);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_SyncMode", CallingConvention = CallingConvention.StdCall)]
        static extern uint _SyncMode(string SerialNumber, Byte Mode);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_SyncAdj", CallingConvention = CallingConvention.StdCall)]
        static extern uint _SyncAdj(string SerialNumber, Byte Com);

        /// <summary>
        /// Data must be preallocated by the caller.
        /// </summary>
        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Ad_Sample", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Ad_Sample(string SerialNumber, [Out]Int32[] Data);

        /// <summary>
        /// ADM passes Settings.ClockDivisionRatio as ClkDiv, and ADM.IndexToTime uses ClkDiv + 1 as
        /// its per-sample time factor.
        /// </summary>
        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Ad_IntClock", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Ad_IntClock(string SerialNumber, ClockSource Sel, UInt32 ClkDiv, FilterSel Filter);

        /// <summary>
        /// Ch is a raw byte: ADM passes 0 and 1 here, while the sampling calls take the Channel
        /// enum.
        /// </summary>
        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Ad_Input", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Ad_Input(string SerialNumber, Byte Ch, AttSel Sens, CoupleSel Couple, GainSel Gain);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Ad_InputChk", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Ad_InputChk(string SerialNumber, Byte Ch, out AttSel Sens, out CoupleSel Couple, out GainSel Gain);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_TrgLevel", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_TrgLevel(string SerialNumber, Triggermode Select, TriggerInSel AinSel, Int32 Level1, Int32 Level2);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_Start", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_Start(string SerialNumber, UInt32 PreTrgLen,SampleChannel SampleChSel);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_Stop", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_Stop(string SerialNumber);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_Status", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_Status(string SerialNumber, Byte Ch, out Byte Status, out UInt32 DataLen);

        /// <summary>
        /// DataLen is in/out: ADM passes the array length in and reads the returned value as the
        /// number of samples written to Data.
        /// </summary>
        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_Data", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_Data(string SerialNumber, Channel Ch,[Out] Int32[] Data, ref UInt32 DataLen);

        [DllImport(DLL_FILE_NAME, EntryPoint = "TUSB0224ADM_Smpl_SoftTrigger", CallingConvention = CallingConvention.StdCall)]
        static extern uint _Smpl_SoftTrigger(string SerialNumber);


        /// <summary>
        /// Status 0 is success; 1 through 8 each throw with their own message, and any other value
        /// takes the default branch. Every failure uses the same exception type, so an
        /// ArgumentException from here does not specifically mean a bad argument.
        /// </summary>
        private static void ThrowException(uint retcode) {
            switch (retcode) {
                case 0:
                    return;
                case 1:
                    throw new ArgumentException("引数が不正です");
                case 2:
                    throw new ArgumentException("接続されていません");
                case 3:
                    throw new ArgumentException("接続されている台数が多すぎます");
                case 4:
                    throw new ArgumentException("デバイスがみつかりません");
                case 5:
                    throw new ArgumentException("デバイスは接続されていません");
                case 6:
                    throw new ArgumentException("USB通信エラーです");
                case 7:
                    throw new ArgumentException("デバイスは接続されています");
                case 8:
                    throw new ArgumentException("サンプリング動作中です");
                default:
                    throw new ArgumentException("不明なエラーです");
            }
        }

        public static void Connect(string SerialNumber) {
            ThrowException(_Connect(SerialNumber));
        }

        /// <summary>
        /// ADM.DisConnect discards any exception thrown from this.
        /// </summary>
        public static void DisConnect(string SerialNumber) {
            ThrowException(_DisConnect(SerialNumber));
        }

        public static void Calib_Val(string SerialNumber, Byte Ch, [Out]Int32[] Offset, [Out]double[] Lsbv) {
            ThrowException(_Calib_Val(SerialNumber, Ch, Offset, Lsbv));
        }

        public static void Dio_In(string SerialNumber, out Byte InData) {
            ThrowException(_Dio_In(SerialNumber, out InData));
        }

        public static void Dio_Out(string SerialNumber, Byte OutData) {
            ThrowException(_Dio_Out(SerialNumber, OutData));
        }

        public static void SyncMode(string SerialNumber, Byte Mode) {
            ThrowException(_SyncMode(SerialNumber, Mode));
        }

        public static void SyncAdj(string SerialNumber, Byte Com) {
            ThrowException(_SyncAdj(SerialNumber, Com));
        }

        public static void Ad_Sample(string SerialNumber, [Out]Int32[] Data) {
            ThrowException(_Ad_Sample(SerialNumber, Data));
        }

        public static void Ad_IntClock(string SerialNumber, ClockSource Sel, UInt32 ClkDiv, FilterSel Filter) {
            ThrowException(_Ad_IntClock(SerialNumber, Sel, ClkDiv, Filter));
        }

        public static void Ad_Input(string SerialNumber, Byte Ch, AttSel Sens, CoupleSel Couple, GainSel Gain) {
            ThrowException(_Ad_Input(SerialNumber, Ch, Sens, Couple, Gain));
        }

        public static void Ad_InputChk(string SerialNumber, Byte Ch, out AttSel Sens, out CoupleSel Couple, out GainSel Gain) {
            ThrowException(_Ad_InputChk(SerialNumber, Ch, out Sens, out Couple, out Gain));
        }

        public static void Smpl_TrgLevel(string SerialNumber, Triggermode Select, TriggerInSel AinSel, Int32 Level1, Int32 Level2) {
            ThrowException(_Smpl_TrgLevel(SerialNumber, Select, AinSel, Level1, Level2));
        }

        /// <summary>
        /// PreTrgLen comes from Settings.PretriggerLength, which ADM.IndexToTime treats as the
        /// index of time zero.
        /// </summary>
        public static void Smpl_Start(string SerialNumber, UInt32 PreTrgLen,SampleChannel SampleChSel) {
            ThrowException(_Smpl_Start(SerialNumber, PreTrgLen,SampleChSel));
        }

        /// <summary>
        /// ADM.Start calls this before every reconfiguration, and ADM.Stop ignores the
        /// ArgumentException it throws on failure.
        /// </summary>
        public static void Smpl_Stop(string SerialNumber) {
            ThrowException(_Smpl_Stop(SerialNumber));
        }

        public static void Smpl_Status(string SerialNumber, Byte Ch, out Byte Status, out UInt32 DataLen) {
            ThrowException(_Smpl_Status(SerialNumber, Ch, out Status, out DataLen));
        }

        public static void Smpl_Data(string SerialNumber, Channel Ch, [Out]Int32[] Data, ref UInt32 DataLen) {
            ThrowException(_Smpl_Data(SerialNumber, Ch, Data, ref DataLen));
        }

        public static void Smpl_SoftTrigger(string SerialNumber) {
            ThrowException(_Smpl_SoftTrigger(SerialNumber));
        }
    }
}
