// Stand-in for the weaver of the ReactiveUI.Fody package (not served), written as a Fody in-solution
// weaver on FodyHelpers. FodyWeavers.xml entry: <ReactiveUI />. For each auto-property marked
//  - [Reactive]: the setter becomes this.RaiseAndSetIfChanged(ref <backing field>, value, "Name"),
//    so a set that changes the value raises PropertyChanging/PropertyChanged through the ReactiveObject;
//  - [ObservableAsProperty]: a field "<Name>k__PropertyHelper" of type ObservableAsPropertyHelper<T> is
//    added (ToPropertyEx stores its helper there) and the getter returns that helper's Value, or the
//    backing field's value while no helper is set.
// Properties written out by hand (no compiler backing field) are left as they are.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    private const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    private const string ObservableAsPropertyAttributeName = "ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute";
    private const string ReactiveObjectInterfaceName = "ReactiveUI.IReactiveObject";
    private const string HelperFieldNameFormat = "<{0}>k__PropertyHelper";

    private MethodReference _raiseAndSetIfChanged;
    private TypeReference _helperType;
    private MethodReference _helperValueGetter;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        _raiseAndSetIfChanged = ModuleDefinition.ImportReference(extensions.Methods.Single(m =>
            m.Name == "RaiseAndSetIfChanged" && m.GenericParameters.Count == 2 && m.Parameters.Count == 4));
        var helper = FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1");
        _helperType = ModuleDefinition.ImportReference(helper);
        _helperValueGetter = ModuleDefinition.ImportReference(helper.Properties.Single(p => p.Name == "Value").GetMethod);

        foreach (var type in ModuleDefinition.GetTypes().Where(t => t.HasProperties))
        {
            foreach (var property in type.Properties.ToList())
            {
                if (HasAttribute(property, ReactiveAttributeName))
                {
                    WeaveReactive(type, property);
                }
                else if (HasAttribute(property, ObservableAsPropertyAttributeName))
                {
                    WeaveObservableAsProperty(type, property);
                }
            }
        }
    }

    private void WeaveReactive(TypeDefinition type, PropertyDefinition property)
    {
        var backingField = FindBackingField(type, property);
        if (backingField == null || property.SetMethod == null)
        {
            WriteInfo($"[Reactive] {type.FullName}.{property.Name} is not an auto-property with a setter; left as written.");
            return;
        }
        if (!CheckReactiveObject(type, property))
        {
            return;
        }

        var raise = new GenericInstanceMethod(_raiseAndSetIfChanged);
        raise.GenericArguments.Add(SelfType(type));
        raise.GenericArguments.Add(property.PropertyType);

        var il = ClearBody(property.SetMethod);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, FieldRef(type, backingField));
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, raise);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }

    private void WeaveObservableAsProperty(TypeDefinition type, PropertyDefinition property)
    {
        var backingField = FindBackingField(type, property);
        if (backingField == null || property.GetMethod == null)
        {
            WriteInfo($"[ObservableAsProperty] {type.FullName}.{property.Name} is not an auto-property; left as written.");
            return;
        }
        if (!CheckReactiveObject(type, property))
        {
            return;
        }

        var fieldType = new GenericInstanceType(_helperType);
        fieldType.GenericArguments.Add(property.PropertyType);
        var helperField = new FieldDefinition(string.Format(HelperFieldNameFormat, property.Name), FieldAttributes.Private, fieldType);
        type.Fields.Add(helperField);
        var helperFieldRef = FieldRef(type, helperField);
        var getValue = new MethodReference(_helperValueGetter.Name, _helperValueGetter.ReturnType, fieldType) { HasThis = true };

        var il = ClearBody(property.GetMethod);
        var noHelper = il.Create(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, helperFieldRef);
        il.Emit(OpCodes.Brfalse_S, noHelper);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, helperFieldRef);
        il.Emit(OpCodes.Callvirt, getValue);
        il.Emit(OpCodes.Ret);
        il.Append(noHelper);
        il.Emit(OpCodes.Ldfld, FieldRef(type, backingField));
        il.Emit(OpCodes.Ret);
    }

    private static bool HasAttribute(PropertyDefinition property, string attributeName) =>
        property.CustomAttributes.Any(a => a.AttributeType.FullName == attributeName);

    private static FieldDefinition FindBackingField(TypeDefinition type, PropertyDefinition property) =>
        type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField" && !f.IsStatic);

    /// <summary>
    /// The class must be an IReactiveObject (a ReactiveObject) to raise its changes; reports an error if not.
    /// </summary>
    private bool CheckReactiveObject(TypeDefinition type, PropertyDefinition property)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(i => i.InterfaceType.FullName == ReactiveObjectInterfaceName))
            {
                return true;
            }
        }

        WriteError($"{type.FullName}.{property.Name}: [Reactive]/[ObservableAsProperty] need a class that is a ReactiveObject (IReactiveObject).");
        return false;
    }

    private static ILProcessor ClearBody(MethodDefinition method)
    {
        method.Body.Instructions.Clear();
        method.Body.Variables.Clear();
        method.Body.ExceptionHandlers.Clear();
        method.DebugInformation.SequencePoints.Clear();
        return method.Body.GetILProcessor();
    }

    /// <summary>
    /// The type as seen from inside itself (Foo&lt;T&gt; for a generic Foo).
    /// </summary>
    private static TypeReference SelfType(TypeDefinition type)
    {
        if (!type.HasGenericParameters)
        {
            return type;
        }

        var self = new GenericInstanceType(type);
        foreach (var parameter in type.GenericParameters)
        {
            self.GenericArguments.Add(parameter);
        }
        return self;
    }

    private static FieldReference FieldRef(TypeDefinition type, FieldDefinition field) =>
        type.HasGenericParameters ? new FieldReference(field.Name, field.FieldType, SelfType(type)) : field;
}
