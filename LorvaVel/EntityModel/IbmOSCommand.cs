/*
 * Runs a server command built from a template in which each parameter appears as @ followed by its
 * name. Execute requires one value per parameter, checks and substitutes each value in order,
 * checks the final length, then sends the text and raises IbmExecuteOSCommandFailException on
 * failure.
 */
using System;
using System.Text;
using System.Windows.Forms;

using LorvaVel;

namespace LorvaVel.EntityModel
{
    public abstract class IbmOSCommand : Entity
    {
        protected abstract String CommandText { get; }
        protected abstract OSCommandParameter[] Parameters { get; }

        protected void Execute(string[] paramValues)
        {
            using (SessionHandle sessionHandle = Context.GetSession(this, true)) {

                IBMi ibmi = (IBMi)sessionHandle;
                OSCommandParameter[] _params = Parameters;
                if (_params.Length != paramValues.Length)
                {
                    throw new InvalidOperationException("Number of arguments provided is incorrect");
                }

                StringBuilder commandBuf = new StringBuilder(CommandText);
                // Markers are switched to char 1 during substitution so that an @ inside an
                // inserted value is never taken for another parameter's marker; the Replace back
                // afterwards restores any markers left unsubstituted.
                commandBuf.Replace('@', (char)1);

                for (int i = 0; i < _params.Length; i++)
                {
                    OSCommandParameter def = _params[i];
                    String v = paramValues[i];
                    // The limit applies to the raw value, before quoting; a MaxLength of zero or
                    // less turns the check off.
                    if (def.MaxLength > 0 && v.Length > def.MaxLength)
                    {
                        throw new InvalidOperationException("Value of parameter " + def.Name + " cannot be longer than " + def.MaxLength + " characters");
                    }
                    // String values have embedded quotes doubled and are then wrapped in quotes,
                    // so A'B becomes 'A''B'.
                    if (def.IsString)
                    {
                        v = v.Replace("'", "''");
                        v = "'" + v + "'";
                    }
                    String pn = ((char)1) + def.Name;
                    commandBuf.Replace(pn, v);

                }

                commandBuf.Replace((char)1, '@');
                // Checked after substitution and quoting, so quotes added there count toward the
                // 256 limit.
                if (commandBuf.Length > 256)
                {
                    throw new InvalidOperationException("Unable to execute command as it is longer than 256 characters: " + commandBuf);
                }

                String result = ibmi.ExecuteCommand(commandBuf.ToString());
                ExceptionHelper.ThrowOnFail(ibmi, typeof(IbmExecuteOSCommandFailException));
                if (result != "OK")
                {
                    throw new IbmExecuteOSCommandFailException("An error has occurred while executing OS command: " + commandBuf);
                }

            }

        }
    }

    /// <summary>
    /// Describes one template parameter: Name is matched right after the @ marker, and IsString
    /// selects quoting.
    /// </summary>
    public class OSCommandParameter
    {

        public bool IsString { get; private set; }
        public int MaxLength { get; private set; }
        public string Name { get; private set; }

        public OSCommandParameter(String name, bool isString, int maxLength)
        {
            Name = name;
            IsString = isString;
            MaxLength = maxLength;
        }

    }
}
