// Stand-in for the ReactiveUI.Fody package (not served here): the weaver, written from what the
// client's [Reactive] properties need.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody
{
    /// <summary>
    /// Rewrites the setter of every [Reactive] auto-property into
    /// <c>this.RaiseAndSetIfChanged(ref backingField, value, "Name")</c>, so that observers of the
    /// object see each change.
    /// </summary>
    public class ModuleWeaver : BaseModuleWeaver
    {
        private const string ReactiveAttribute = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

        public override IEnumerable<string> GetAssembliesForScanning()
        {
            yield return "ReactiveUI";
        }

        public override void Execute()
        {
            var raiseAndSet = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
                .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));

            foreach (var type in ModuleDefinition.GetTypes())
            {
                // Only [Reactive] is handled, and the declaring type is never checked for
                // IReactiveObject. The ReactiveUI.Fody weaver also weaves [ObservableAsProperty],
                // and it reports an error for a [Reactive] property on a type that is not a
                // reactive object.
                foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == ReactiveAttribute)))
                {
                    var field = type.Fields.SingleOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                    if (field is null || property.SetMethod is null)
                    {
                        WriteError($"[Reactive] needs an auto-property with a setter: {type.FullName}.{property.Name}.");
                        continue;
                    }

                    var call = new GenericInstanceMethod(raiseAndSet);
                    call.GenericArguments.Add(type);
                    call.GenericArguments.Add(property.PropertyType);

                    var body = property.SetMethod.Body;
                    body.Instructions.Clear();
                    property.SetMethod.DebugInformation.SequencePoints.Clear();
                    var il = body.GetILProcessor();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldflda, field);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Ldstr, property.Name);
                    il.Emit(OpCodes.Call, call);
                    il.Emit(OpCodes.Pop);
                    il.Emit(OpCodes.Ret);

                    property.CustomAttributes.Remove(property.CustomAttributes.First(a => a.AttributeType.FullName == ReactiveAttribute));
                }
            }
        }

        public override bool ShouldCleanReference => false;
    }
}
