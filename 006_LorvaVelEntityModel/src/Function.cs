/*
 * Calls a named server function from typed parameter objects. Input fields are converted and
 * passed, output fields are registered to receive values, and working lists are sent before the
 * call and read back after it. The results are then copied into the output parameters.
 */
namespace LorvaVel.EntityModel {
 using System;
 using System.Collections.Generic;
 public abstract class Function<T, U, V, W> : Entity
  where T : FunctionInvokeInfo<U, V, W>, new()
  where U : FunctionParameters, new()
  where V : FunctionParameters, new()
  where W : WorkingListContainer, new() {
 protected Function() {
 }
 protected internal abstract EntityName Name {
  get;
 }
 protected void InvokeBase(T info) {
  // The session handle is disposed at the end of the using block, including when the call throws.
  using (SessionHandle handle = Context.GetSession(this, true)) {
   Session session = (Session) handle;
   LorvaVel.Function function = session.Function(Name.PhysicalName);
   // Server fields are cached per model field, so a field present in both In and Out uses one
   // server field that is both passed and received.
   Dictionary<Field, LorvaVel.Field> serverFields = new Dictionary<Field, LorvaVel.Field>();
   List<LorvaVel.Field>[] fieldLists = new List<LorvaVel.Field>[] { new List<LorvaVel.Field>(), new List<LorvaVel.Field>() };
   // Only the first list, the inputs, gets values assigned; output fields are registered without a
   // value.
   bool[] assignValues = new bool[] { true, false };
   FunctionParameters[] parameters = new FunctionParameters[] { info.In, info.Out };
   for (int i = 0; i < parameters.Length; i++) {
    foreach (Field field in parameters[i].GetFields()) {
     LorvaVel.Field serverField;
     if (!serverFields.TryGetValue(field, out serverField)) {
      serverField = field.ToDaltavoField(session);
      serverFields.Add(field, serverField);
     }
     object value = info.In.GetValue(field);
     value = Field.ConvertType(serverField.Type, value);
     if (assignValues[i]) {
      serverField.Value = value;
     }
     fieldLists[i].Add(serverField);
    }
   }
   function.PassFields(fieldLists[0].ToArray());
   function.ReceiveFields(fieldLists[1].ToArray());
   foreach (WorkingList list in info.Lists.GetWorkingLists()) {
    list.ToDaltavoWorkingList(function, session);
   }
   function.Call();
   // If ThrowOnFail throws, nothing is copied back, so Out and the working lists keep their
   // earlier contents.
   ExceptionHelper.ThrowOnFail(function);
   foreach (Field field in info.Out.GetFields()) {
    info.Out.SetValue(field, serverFields[field].Value);
   }
   foreach (WorkingList list in info.Lists.GetWorkingLists()) {
    list.FromDaltavoWorkingList(function, session);
   }
  }
 }
}
}
