/*
 * Reuses NumberValidator to require a nonempty value from 1 to 65535.
 */
namespace UIBase.Validators {

    public class TcpPortValidator : NumberValidator {

        public TcpPortValidator() {
            this.AllowEmpty = false;
            this.Max = ushort.MaxValue;
            this.Min = 1;
        }
    }
}
