// Stand-in: the COM server side of the DirectShow stand-in (Windows' quartz and qedit are not
// here). The parts use DirectShow as COM: they create [ComImport] classes with `new`, call the
// interfaces of what they get, and release it with Marshal.ReleaseComObject. So that Mono treats
// the stand-in's objects as real COM objects, each managed implementation is handed out as a
// native COM object of its own: an identity block and one block per interface, whose vtables
// call back into managed code. The calls arrive here with their raw native arguments and are
// unmarshaled by the interface's own declaration (reflection), then the implementation runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DirectShowLib.StandIn
{
    static class ComServer
    {
        const int S_OK = 0, E_NOINTERFACE = unchecked((int)0x80004002), E_FAIL = unchecked((int)0x80004005),
            CLASS_E_CLASSNOTAVAILABLE = unchecked((int)0x80040111);
        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        delegate int FactoryFn(IntPtr clsid, IntPtr iid, IntPtr ppv);
        delegate int QueryInterfaceFn(IntPtr self, IntPtr iid, IntPtr ppv);
        delegate int RefFn(IntPtr self);

        [DllImport("ole32")]
        static extern void StandInRegisterFactory(FactoryFn factory);

        /// <summary>The classes that `new` of a [ComImport] class of this library creates.</summary>
        static readonly Dictionary<Guid, Func<object>> classes = new Dictionary<Guid, Func<object>>();

        sealed class Record
        {
            public object Impl;
            public int Refs;
            public IntPtr Identity;
            public readonly Dictionary<Type, IntPtr> Blocks = new Dictionary<Type, IntPtr>();
        }

        static readonly object gate = new object();
        static readonly Dictionary<IntPtr, Record> byBlock = new Dictionary<IntPtr, Record>();
        static readonly Dictionary<object, Record> byImpl = new Dictionary<object, Record>(ReferenceComparer.Instance);
        static readonly Dictionary<Type, IntPtr> vtables = new Dictionary<Type, IntPtr>();
        static readonly List<Delegate> keepAlive = new List<Delegate>();
        static IntPtr unknownVtable;

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        [ModuleInitializer]
        internal static void Register()
        {
            FactoryFn factory = Create;
            keepAlive.Add(factory);
            StandInRegisterFactory(factory);
            Classes.Register(classes);
        }

        static int Create(IntPtr clsid, IntPtr iid, IntPtr ppv)
        {
            Marshal.WriteIntPtr(ppv, IntPtr.Zero);
            if (!classes.TryGetValue(Marshal.PtrToStructure<Guid>(clsid), out var create))
                return CLASS_E_CLASSNOTAVAILABLE;
            object impl;
            try { impl = create(); }
            catch (Exception e) { return HResult(e); }
            lock (gate)
            {
                var record = RecordFor(impl);
                int hr = QueryInterface(record.Identity, iid, ppv);
                if (record.Refs == 0) Forget(record);
                return hr;
            }
        }

        /// <summary>The COM object (runtime callable wrapper) of a managed implementation.</summary>
        public static object Wrap(object impl)
        {
            if (impl == null || Marshal.IsComObject(impl)) return impl;
            IntPtr identity;
            lock (gate)
            {
                var record = RecordFor(impl);
                record.Refs++;
                identity = record.Identity;
            }
            object wrapper = Marshal.GetObjectForIUnknown(identity);
            Marshal.Release(identity);
            return wrapper;
        }

        /// <summary>The managed implementation behind one of this server's COM objects.</summary>
        public static object Unwrap(object o)
        {
            if (o == null || !Marshal.IsComObject(o)) return o;
            IntPtr identity;
            // Mono has no IUnknown left for a wrapper that Marshal.ReleaseComObject released;
            // Windows throws this exception there.
            try { identity = Marshal.GetIUnknownForObject(o); }
            catch (ArgumentNullException) { throw new InvalidComObjectException("COM object that has been separated from its underlying RCW cannot be used."); }
            try { return FromPointer(identity); }
            finally { Marshal.Release(identity); }
        }

        public static T Unwrap<T>(object o) where T : class => Unwrap(o) as T;

        static Record RecordFor(object impl)
        {
            if (byImpl.TryGetValue(impl, out var record)) return record;
            record = new Record { Impl = impl, Identity = NewBlock(UnknownVtable) };
            byBlock[record.Identity] = record;
            byImpl[impl] = record;
            return record;
        }

        /// <summary>
        /// An object released for the last time answers no more calls. Its blocks stay allocated:
        /// Mono keeps the pointers of its wrappers until they are finalized (the last at exit) and
        /// releases them then, which must reach these vtables and not memory given to another object.
        /// </summary>
        static void Forget(Record record)
        {
            byImpl.Remove(record.Impl);
            byBlock.Remove(record.Identity);
            foreach (var block in record.Blocks.Values)
                byBlock.Remove(block);
        }

        static IntPtr NewBlock(IntPtr vtable)
        {
            IntPtr block = Marshal.AllocHGlobal(2 * IntPtr.Size);
            Marshal.WriteIntPtr(block, vtable);
            Marshal.WriteIntPtr(block, IntPtr.Size, IntPtr.Zero);
            return block;
        }

        static IntPtr UnknownVtable
        {
            get
            {
                if (unknownVtable == IntPtr.Zero) unknownVtable = BuildVtable(new Delegate[0]);
                return unknownVtable;
            }
        }

        static IntPtr BuildVtable(Delegate[] methods)
        {
            var slots = new List<Delegate> { (QueryInterfaceFn)QueryInterface, (RefFn)AddRef, (RefFn)Release };
            slots.AddRange(methods);
            keepAlive.AddRange(slots);
            IntPtr vtable = Marshal.AllocHGlobal(slots.Count * IntPtr.Size);
            for (int i = 0; i < slots.Count; i++)
                Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(slots[i]));
            return vtable;
        }

        /// <summary>One vtable a COM interface: its methods in declaration order.</summary>
        static IntPtr VtableFor(Type itf)
        {
            if (vtables.TryGetValue(itf, out var vtable)) return vtable;
            var methods = itf.GetMethods().OrderBy(m => m.MetadataToken).Select(Slot).ToArray();
            return vtables[itf] = BuildVtable(methods);
        }

        static int QueryInterface(IntPtr self, IntPtr iidPtr, IntPtr ppv)
        {
            Guid iid = Marshal.PtrToStructure<Guid>(iidPtr);
            lock (gate)
            {
                Marshal.WriteIntPtr(ppv, IntPtr.Zero);
                if (!byBlock.TryGetValue(self, out var record)) return E_NOINTERFACE;
                IntPtr block;
                if (iid == IID_IUnknown) block = record.Identity;
                else
                {
                    var itf = record.Impl.GetType().GetInterfaces().FirstOrDefault(t => t.IsImport && t.GUID == iid);
                    if (itf == null) return E_NOINTERFACE;
                    if (!record.Blocks.TryGetValue(itf, out block))
                    {
                        block = NewBlock(VtableFor(itf));
                        record.Blocks[itf] = block;
                        byBlock[block] = record;
                    }
                }
                record.Refs++;
                Marshal.WriteIntPtr(ppv, block);
                return S_OK;
            }
        }

        static int AddRef(IntPtr self)
        {
            lock (gate) return byBlock.TryGetValue(self, out var record) ? ++record.Refs : 0;
        }

        /// <summary>The last Release of an object that is IDisposable disposes it (a graph stops), as on Windows.</summary>
        static int Release(IntPtr self)
        {
            IDisposable last = null;
            int refs;
            lock (gate)
            {
                if (!byBlock.TryGetValue(self, out var record)) return 0;
                if ((refs = --record.Refs) == 0)
                {
                    Forget(record);
                    last = record.Impl as IDisposable;
                }
            }
            last?.Dispose();
            return refs;
        }

        /// <summary>An AddRef'd native pointer of the given interface (or IUnknown) of an object.</summary>
        public static IntPtr GetPointer(object o, Type itf)
        {
            if (o == null) return IntPtr.Zero;
            if (Marshal.IsComObject(o))
            {
                var impl = Unwrap(o);
                if (ReferenceEquals(impl, o))
                    return itf.IsInterface && itf.IsImport ? Marshal.GetComInterfaceForObject(o, itf) : Marshal.GetIUnknownForObject(o);
                o = impl;
            }
            lock (gate)
            {
                var record = RecordFor(o);
                if (!itf.IsInterface || !itf.IsImport || !itf.IsInstanceOfType(o))
                {
                    record.Refs++;
                    return record.Identity;
                }
                IntPtr iid = Marshal.AllocHGlobal(16), ppv = Marshal.AllocHGlobal(IntPtr.Size);
                try
                {
                    Marshal.StructureToPtr(itf.GUID, iid, false);
                    QueryInterface(record.Identity, iid, ppv);
                    return Marshal.ReadIntPtr(ppv);
                }
                finally
                {
                    Marshal.FreeHGlobal(iid);
                    Marshal.FreeHGlobal(ppv);
                }
            }
        }

        /// <summary>The object behind a native pointer: this server's implementation, or the caller's own object.</summary>
        public static object FromPointer(IntPtr p)
        {
            if (p == IntPtr.Zero) return null;
            lock (gate)
                if (byBlock.TryGetValue(p, out var record)) return record.Impl;
            return Marshal.GetObjectForIUnknown(p);
        }

        static int HResult(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return e is COMException com ? com.ErrorCode : e.HResult != 0 ? e.HResult : E_FAIL;
        }

        // Raw slots: `this` and every argument as a machine word (the stand-in's interfaces take
        // only integers, pointers, handles and references).
        delegate int Raw0(IntPtr self);
        delegate int Raw1(IntPtr self, IntPtr a);
        delegate int Raw2(IntPtr self, IntPtr a, IntPtr b);
        delegate int Raw3(IntPtr self, IntPtr a, IntPtr b, IntPtr c);
        delegate int Raw4(IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d);
        delegate int Raw5(IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e);
        delegate int Raw6(IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e, IntPtr f);
        delegate int Raw7(IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e, IntPtr f, IntPtr g);
        delegate int Raw8(IntPtr self, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e, IntPtr f, IntPtr g, IntPtr h);

        static Delegate Slot(MethodInfo method)
        {
            bool retval = (method.MethodImplementationFlags & MethodImplAttributes.PreserveSig) == 0 && method.ReturnType != typeof(void);
            int count = method.GetParameters().Length + (retval ? 1 : 0);
            Func<IntPtr, IntPtr[], int> call = (self, raw) => Invoke(method, self, raw);
            switch (count)
            {
                case 0: return new Raw0(s => call(s, new IntPtr[0]));
                case 1: return new Raw1((s, a) => call(s, new[] { a }));
                case 2: return new Raw2((s, a, b) => call(s, new[] { a, b }));
                case 3: return new Raw3((s, a, b, c) => call(s, new[] { a, b, c }));
                case 4: return new Raw4((s, a, b, c, d) => call(s, new[] { a, b, c, d }));
                case 5: return new Raw5((s, a, b, c, d, e) => call(s, new[] { a, b, c, d, e }));
                case 6: return new Raw6((s, a, b, c, d, e, f) => call(s, new[] { a, b, c, d, e, f }));
                case 7: return new Raw7((s, a, b, c, d, e, f, g) => call(s, new[] { a, b, c, d, e, f, g }));
                case 8: return new Raw8((s, a, b, c, d, e, f, g, h) => call(s, new[] { a, b, c, d, e, f, g, h }));
                // Methods with more than eight words of arguments are refused here when their
                // vtable is built. A retval pointer counts as one of the eight. Real COM puts no
                // such limit on an interface method.
                default: throw new NotSupportedException(method.Name + ": too many arguments for the stand-in");
            }
        }

        static int Invoke(MethodInfo method, IntPtr self, IntPtr[] raw)
        {
            object impl;
            lock (gate)
            {
                // A call through a block of an object already released for the last time gets
                // E_FAIL here. On Windows the object is freed at that point, so such a call has no
                // defined outcome.
                if (!byBlock.TryGetValue(self, out var record)) return E_FAIL;
                impl = record.Impl;
            }
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            try
            {
                for (int i = 0; i < parameters.Length; i++) args[i] = In(parameters[i], raw[i]);
                object result = method.Invoke(impl, args);
                for (int i = 0; i < parameters.Length; i++) Out(parameters[i], raw[i], args[i]);
                if ((method.MethodImplementationFlags & MethodImplAttributes.PreserveSig) != 0)
                    return method.ReturnType == typeof(int) ? (int)result : S_OK;
                if (method.ReturnType != typeof(void)) Write(method.ReturnType, raw[parameters.Length], result);
                return S_OK;
            }
            catch (Exception e)
            {
                return HResult(e);
            }
        }

        static bool IsLayoutClass(Type t) => t.IsClass && !t.IsArray && t != typeof(string) && (t.IsLayoutSequential || t.IsExplicitLayout);
        static bool IsReference(Type t) => t.IsInterface || t == typeof(object);

        static object In(ParameterInfo p, IntPtr raw)
        {
            Type t = p.ParameterType;
            if (t.IsByRef)
                return p.IsOut && !p.IsIn ? Default(t.GetElementType()) : Read(t.GetElementType(), raw);
            if (t == typeof(IntPtr)) return raw;
            if (t == typeof(string)) return Marshal.PtrToStringUni(raw);
            if (IsReference(t)) return FromPointer(raw);
            if (IsLayoutClass(t) || t.IsValueType && !t.IsPrimitive && !t.IsEnum)
                return raw == IntPtr.Zero ? null : Marshal.PtrToStructure(raw, t);
            return Word(t, (long)raw);
        }

        static void Out(ParameterInfo p, IntPtr raw, object value)
        {
            Type t = p.ParameterType;
            if (t.IsByRef) Write(t.GetElementType(), raw, value);
            else if (p.IsOut && IsLayoutClass(t) && raw != IntPtr.Zero && value != null)
                Marshal.StructureToPtr(WrapFields(value), raw, false);
        }

        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        /// <summary>An integer-like value from a machine word or memory.</summary>
        static object Word(Type t, long word)
        {
            Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
            object v;
            if (u == typeof(bool)) v = (int)word != 0;
            else if (u == typeof(int)) v = (int)word;
            else if (u == typeof(uint)) v = (uint)word;
            else if (u == typeof(short)) v = (short)word;
            else if (u == typeof(ushort)) v = (ushort)word;
            else if (u == typeof(byte)) v = (byte)word;
            else if (u == typeof(long)) v = word;
            else if (u == typeof(ulong)) v = (ulong)word;
            else if (u == typeof(double)) v = BitConverter.Int64BitsToDouble(word);
            else if (u == typeof(float)) v = BitConverter.ToSingle(BitConverter.GetBytes((int)word), 0);
            else throw new NotSupportedException("stand-in cannot pass " + t);
            return t.IsEnum ? Enum.ToObject(t, v) : v;
        }

        static object Read(Type t, IntPtr at)
        {
            if (at == IntPtr.Zero) return Default(t);
            if (t == typeof(IntPtr)) return Marshal.ReadIntPtr(at);
            if (t == typeof(string)) return Marshal.PtrToStringUni(Marshal.ReadIntPtr(at));
            if (IsReference(t)) return FromPointer(Marshal.ReadIntPtr(at));
            if (IsLayoutClass(t))
            {
                IntPtr p = Marshal.ReadIntPtr(at);
                return p == IntPtr.Zero ? null : Marshal.PtrToStructure(p, t);
            }
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum) return Marshal.PtrToStructure(at, t);
            return Word(t, Marshal.ReadInt64(at));
        }

        static void Write(Type t, IntPtr at, object value)
        {
            if (at == IntPtr.Zero) return;
            if (t == typeof(IntPtr)) Marshal.WriteIntPtr(at, (IntPtr)value);
            else if (t == typeof(string)) Marshal.WriteIntPtr(at, value == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni((string)value));
            else if (IsReference(t)) Marshal.WriteIntPtr(at, GetPointer(value, t));
            else if (IsLayoutClass(t))
            {
                IntPtr p = IntPtr.Zero;
                if (value != null)
                {
                    p = Marshal.AllocCoTaskMem(Marshal.SizeOf(t));
                    Marshal.StructureToPtr(WrapFields(value), p, false);
                }
                Marshal.WriteIntPtr(at, p);
            }
            else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum) Marshal.StructureToPtr(WrapFields(value), at, false);
            else
            {
                Type u = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                if (u == typeof(bool)) Marshal.WriteInt32(at, (bool)value ? 1 : 0);
                else if (u == typeof(long) || u == typeof(ulong)) Marshal.WriteInt64(at, Convert.ToInt64(value));
                else if (u == typeof(double)) Marshal.WriteInt64(at, BitConverter.DoubleToInt64Bits((double)value));
                else if (u == typeof(float)) Marshal.WriteInt32(at, BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0));
                else if (u == typeof(short) || u == typeof(ushort)) Marshal.WriteInt16(at, unchecked((short)Convert.ToInt32(value)));
                else if (u == typeof(byte)) Marshal.WriteByte(at, Convert.ToByte(value));
                else Marshal.WriteInt32(at, unchecked((int)Convert.ToInt64(value)));
            }
        }

        /// <summary>Interface fields of a struct handed out hold COM objects, not bare implementations.</summary>
        static object WrapFields(object value)
        {
            foreach (var field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (IsReference(field.FieldType)) field.SetValue(value, Wrap(field.GetValue(value)));
            return value;
        }
    }
}
