/*
 * Calls an external program named by Name through a session, turning each ProgramParameter into a
 * direction, a data type and a value held in parallel lists indexed like parameters. Only each
 * parameter's first primitive value is sent; after the call that same slot is overwritten from the
 * argument array before SetPrimitiveValues copies the whole set back into the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorvaVel.EntityModel
{
    public abstract class Program : Entity
    {
        protected void Invoke(ProgramParameter[] parameters)
        {
            // The handle is disposed when Invoke ends, even if the call throws.
            using (SessionHandle handle = this.Context.GetSession(this, true))
            {
                IBMi session = (IBMi)handle;

                List<ProgramParameter[]> indexer = new List<ProgramParameter[]>();
                List<IBMi3GLCallTypes> dataTypes = new List<IBMi3GLCallTypes>();
                List<IBMiParameterDirection> directions = new List<IBMiParameterDirection>();
                List<object> paramValues = new List<object>();

                foreach (ProgramParameter parameter in parameters)
                {
                    ProgramParameter[] primValues = parameter.Info.GetPrimitiveValues(parameter);

                    indexer.Add(primValues);

                    IBMiParameterDirection direction;
                    // A parameter with neither IsIn nor IsOut set falls through to OutputOnly.
                    if (parameter.IsIn && parameter.IsOut)
                    {
                        direction = IBMiParameterDirection.InputAndOutput;
                    }
                    else if (parameter.IsIn)
                    {
                        direction = IBMiParameterDirection.InputOnly;
                    }
                    else
                    {
                        direction = IBMiParameterDirection.OutputOnly;
                    }
                    directions.Add(direction);
                    paramValues.Add(primValues[0].Value);

                    IBMi3GLCallTypes dataType;
                    if (parameter.Info is ProgramNumericParamInfo)
                    {
                        ProgramNumericParamInfo npinfo = (ProgramNumericParamInfo)parameter.Info;
                        // Numeric parameters map to an enum member by name, e.g. Length 7 and
                        // Decimals 2 give Packed_7_2; a combination with no such member makes
                        // Enum.Parse throw ArgumentException.
                        string typeName = "Packed_" + npinfo.Length + "_" + npinfo.Decimals;
                        dataType = (IBMi3GLCallTypes)Enum.Parse(typeof(IBMi3GLCallTypes), typeName);
                    }
                    else
                    {
                        dataType = IBMi3GLCallTypes.Alpha;
                    }
                    dataTypes.Add(dataType);
                }

                object[] argumentValues = paramValues.ToArray();

                // The same argumentValues array is read in the loop below, so returned values are
                // picked up from it by index.
                session.IBMi3GLCall(Name, dataTypes.ToArray(), directions.ToArray(), argumentValues);

                for (int i = 0; i < parameters.Length; i++)
                {
                    indexer[i][0].Value = argumentValues[i];
                    parameters[i].Info.SetPrimitiveValues(parameters[i], indexer[i]);
                }
            }
        }

        protected abstract string Name { get; }
    }
}
