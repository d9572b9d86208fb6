/*
 * Invokes a named function obtained from a session, mapping typed parameters to and from it.
 * InvokeBase converts each In and Out field into a session field, sharing one session field per
 * distinct Field through a lookup, and assigns converted values only on the input pass. It
 * registers the two lists as passed and received fields and writes every working list into the
 * call. After the call and a failure check, it copies the received values into Out and reads the
 * working lists back from the function.
 */
using System;
using LorvaVel;
using System.Collections.Generic;
using System.Data;

namespace LorvaVel.EntityModel
{
    public abstract class Function<T, U, V, W> : Entity
        where T : FunctionInvokeInfo<U, V, W>, new()
        where U : FunctionParameters, new()
        where V : FunctionParameters, new()
        where W : WorkingListContainer, new()
    {
        protected internal abstract EntityName Name { get; }

        protected void InvokeBase(T info)
        {
            // The session handle is disposed when the block ends, including when the call or the
            // check throws.
            using (SessionHandle handle = Context.GetSession(this, true))
            {
                Session session = (Session)handle;

                Function function = session.Function(Name.PhysicalName);

                // A Field present in both In and Out maps to one session field, so the value read
                // back after the call comes from the same object that was passed.
                Dictionary<Field, LorvaVel.Field> daltavoFieldsLUT = new Dictionary<Field, LorvaVel.Field>();

                List<LorvaVel.Field>[] io = new List<LorvaVel.Field>[2] { new List<LorvaVel.Field>(), new List<LorvaVel.Field>() };
                // Index 0 is the input pass, whose values are assigned; index 1 only registers
                // output fields for receiving.
                bool[] pass = new bool[2] { true, false };

                FunctionParameters[] parameters = new FunctionParameters[2] { info.In, info.Out };

                for (int p = 0; p < parameters.Length; p++)
                {
                    Field[] fields = parameters[p].GetFields();

                    for (int i = 0; i < fields.Length; i++)
                    {
                        Field field = fields[i];
                        LorvaVel.Field daltavoField;
                        
                        if (!daltavoFieldsLUT.TryGetValue(field, out daltavoField))
                        {
                            daltavoField = field.ToDaltavoField(session);

                            daltavoFieldsLUT.Add(field, daltavoField);
                        }

                        object v = info.In.GetValue(field);
                        v = Field.ConvertType(daltavoField.Type, v);

                        if (pass[p]) daltavoField.Value = v;

                        io[p].Add(daltavoField);
                    }
                }

                function.PassFields(io[0].ToArray());
                function.ReceiveFields(io[1].ToArray());

                WorkingList[] wllist = info.Lists.GetWorkingLists();
                for (int i = 0; i < wllist.Length; i++)
                {
                    WorkingList wl = wllist[i];
                    wl.ToDaltavoWorkingList(function, session);
                }

                function.Call();

                ExceptionHelper.ThrowOnFail(function);

                // Relies on Out.GetFields returning the fields the first loop entered into the
                // lookup; any other field would throw KeyNotFoundException.
                Field[] fs = info.Out.GetFields();
                for (int i = 0; i < fs.Length; i++)
                {
                    Field field = fs[i];
                    LorvaVel.Field lf = daltavoFieldsLUT[field];

                    info.Out.SetValue(field, lf.Value);
                }

                WorkingList[] wl_list = info.Lists.GetWorkingLists();
                for (int i = 0; i < wl_list.Length; i++)
                {
                    WorkingList wl = wl_list[i];
                    wl.FromDaltavoWorkingList(function, session);
                }
            }
        }
    }
}
