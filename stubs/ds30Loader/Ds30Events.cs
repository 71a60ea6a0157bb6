// Replacement for the ds30Loader library, which no package registry serves: the events that the
// loader raises and the windows handle. Not the real library.
using System;

namespace ds30Loader
{
    public class Ds30EventArgs : EventArgs
    {
        /// <summary>
        /// The loader's operations. The names after the first block are older names of the same
        /// values, kept for MainForm.
        /// </summary>
        public enum OperationT
        {
            OPER_DETECT_PORT, OPER_LOAD, OPER_CONFIGURE, OPER_MASS_ERASE, OPER_ERASE_AUTO,
            OPER_LOAD_IMAGE, OPER_WRITE_EE, OPER_WRITE_CFG,
            UART_OP = OPER_DETECT_PORT, HEX_PARSE_OP = OPER_LOAD, INITIALIZATION_OP = OPER_CONFIGURE,
            BL_READ_PROP_OP = OPER_MASS_ERASE, BL_WRITE_FLASH_OP = OPER_ERASE_AUTO,
            BL_ERASE_FLASH_OP = OPER_LOAD_IMAGE, BL_ERASE_EE_OP = OPER_WRITE_CFG, BL_WRITE_EE_OP = OPER_WRITE_EE
        }

        /// <summary>
        /// The status of an operation. Setup carries a progress range (Data1 minimum, Data2
        /// maximum), Progress a value in it, Data a result in Data1; Error ends an operation that
        /// failed, with the reason in Message.
        /// </summary>
        public enum StatusT
        {
            Start, Message, Data, Success, Setup, Progress, Finish, Error,
            STARTED = Start, INFO = Message, SUCCESS = Data, STOPPED = Success,
            PROGRESS_START = Setup, IN_PROGRESS = Progress, PROGRESS_END = Finish, ERROR = Error
        }

        public Ds30EventArgs(OperationT operation, StatusT status, string message, object data1, object data2)
        {
            Operation = operation;
            Status = status;
            Message = message;
            Data1 = data1;
            Data2 = data2;
        }

        public OperationT Operation { get; }
        public StatusT Status { get; }
        public string Message { get; }
        public object Data1 { get; }
        public object Data2 { get; }
    }

    public static class Ds30Events
    {
        public delegate void ds30EventDelegate(object sender, Ds30EventArgs e);

        /// <summary>
        /// Raised on the thread that runs the operation: the caller's for parsing, the writing
        /// thread for WriteDevice.
        /// </summary>
        public static event ds30EventDelegate Ds30Event;

        internal static void Raise(Ds30EventArgs.OperationT operation, Ds30EventArgs.StatusT status,
            string message = null, object data1 = null, object data2 = null)
        {
            Ds30Event?.Invoke(null, new Ds30EventArgs(operation, status, message, data1, data2));
        }
    }
}
