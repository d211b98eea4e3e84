/*
 * Parses .proto source text into a GrpcServiceInformation model. The text is loaded into a
 * protobuf-net FileDescriptorSet and processed. Any reported errors are joined into one exception,
 * which is logged with the proto text and rethrown. The name, namespace and syntax come from the
 * first file in the set. Entities, enums, extensions and services are then read across all files
 * in that order. Services come last because each method's input and output are looked up among the
 * entities and enums already collected.
 */
using Google.Protobuf.Reflection;
using ProtoBuf.Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    using Exception = System.Exception;
    public class GrpcServiceUtil
    {
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GrpcServiceInformation GetGrpcServiceInformation(string name, string protoContent, string defaultAddress)
        {
            try
            {
                FileDescriptorSet fileDescriptorSet = new FileDescriptorSet();
                fileDescriptorSet.Add(name, true, new StringReader(protoContent));
                // Problems found while processing are read back through GetErrors in the next step
                // instead of being caught here.
                fileDescriptorSet.Process();

                Error[] errors = fileDescriptorSet.GetErrors();
                // Any entry returned by GetErrors stops the read. The messages are joined one per
                // line into a single exception, which the catch below logs.
                if (errors.Any())
                {
                    throw new Exception(string.Join(Environment.NewLine, errors.Select(error => error.Message)));
                }

                // Header values are taken from Files[0] only, so if the set holds several files,
                // the later ones add content but not a name or namespace.
                GrpcServiceInformation grpcServiceInformation = new GrpcServiceInformation

                {
                    BaseUrl = defaultAddress,
                    Name = GetName(fileDescriptorSet.Files[0]),
                    ServiceNamespace = GetServiceNamespace(fileDescriptorSet.Files[0]),
                    SyntaxVersion = fileDescriptorSet.Files[0].Syntax,
                };

                // Order matters: ReadServices resolves method inputs and outputs by searching
                // Entities and Enums, which must be filled first.
                ReadEntities(grpcServiceInformation, fileDescriptorSet.Files);
                ReadEnums(grpcServiceInformation, fileDescriptorSet.Files);
                ReadExtensions(grpcServiceInformation, fileDescriptorSet.Files);
                ReadServices(grpcServiceInformation, fileDescriptorSet.Files, defaultAddress);

                return grpcServiceInformation;
            }
            catch (Exception e)
            {
                // The whole proto text goes into the log message. The bare throw then rethrows the
                // original exception with its stack trace unchanged.
                ExceptionLogger.LogException(e, "getting gRPC service information for {0}", protoContent);
                throw;
            }
        }
        #endregion

        #region Methods - Private
        /// <summary>
        /// Reads only file-level extensions. Extensions declared inside a message are stored on
        /// that entity by ReadEntity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadExtensions(GrpcServiceInformation grpcServiceInformation, List<FileDescriptorProto> files)
        {
            foreach (FileDescriptorProto file in files)
            {
                foreach (FieldDescriptorProto extension in file.Extensions)
                {
                    GrpcProperty grpcProperty = ReadExtension(extension);
                    grpcServiceInformation.Extensions.Add(grpcProperty);
                }
            }
        }

        /// <summary>
        /// Maps one field descriptor to a GrpcProperty. Type holds the C# name from
        /// GrpcTypeResolver, while TypeName keeps the raw proto type name. OneOfIndex is -1 when
        /// the descriptor has no oneof index set, and ReadEntity relies on this to separate plain
        /// fields from oneof members.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcProperty ReadExtension(FieldDescriptorProto field)
        {
            // Starts false because Resolve only ever sets it to true, for wrapper types or names
            // containing "Nullable".
            bool isNullable = false;
            string typeName = GrpcTypeResolver.Resolve(field.TypeName, (int)field.type, ref isNullable);

            return new GrpcProperty
            {
                Name = field.Name,
                VariableName = NamingHelper.ToVariableName(field.Name),
                Number = field.Number,
                Label = (int)field.label,
                OneOfIndex = field.ShouldSerializeOneofIndex() ? field.OneofIndex : -1,
                TypeIndex = (int)field.type,
                Extendee = field.Extendee,
                DefaultValue = field.DefaultValue,
                TypeName = field.TypeName,
                Type = typeName,
                IsNullable = isNullable,
            };
        }

        /// <summary>
        /// Only file-level enums go into the service-wide list. Enums nested in messages are
        /// attached to their entity instead, so GetInput cannot find them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadEnums(GrpcServiceInformation grpcServiceInformation, List<FileDescriptorProto> files)
        {
            foreach (FileDescriptorProto file in files)
            {
                foreach (EnumDescriptorProto enumDescriptorProto in file.EnumTypes)
                {
                    GrpcEnum grpcEnum = ReadEnum(grpcServiceInformation, enumDescriptorProto);
                    grpcServiceInformation.Enums.Add(grpcEnum);
                }
            }
        }

        /// <summary>
        /// Gives the enum the service namespace, so nested and top-level enums share one target
        /// namespace. Values, reserved ranges and reserved names are copied in descriptor order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcEnum ReadEnum(GrpcServiceInformation grpcServiceInformation, EnumDescriptorProto enumProto)
        {
            GrpcEnum grpcEnum = new GrpcEnum
            {
                Name = enumProto.Name,
                TargetNamespace = grpcServiceInformation.ServiceNamespace,
            };

            foreach (EnumValueDescriptorProto value in enumProto.Values)
            {
                GrpcEnumValue grpcEnumValue = new GrpcEnumValue()
                {
                    Name = value.Name,
                    Number = value.Number,
                };

                grpcEnum.Values.Add(grpcEnumValue);
            }

            foreach (EnumDescriptorProto.EnumReservedRange reservedRangeDescriptorProto in enumProto.ReservedRanges)
            {
                GrpcReservedRange grpcReservedRange = new GrpcReservedRange
                {
                    Start = reservedRangeDescriptorProto.Start,
                    End = reservedRangeDescriptorProto.End,
                };

                grpcEnum.ReservedRanges.Add(grpcReservedRange);
            }

            grpcEnum.ReservedNames.AddRange(enumProto.ReservedNames);

            return grpcEnum;
        }

        /// <summary>
        /// The Where filter keeps only unary methods, so streaming methods are dropped and both
        /// streaming flags on each kept method are false. Output is resolved with the same lookup
        /// as Input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadServices(GrpcServiceInformation grpcServiceInformation, List<FileDescriptorProto> files, string defaultAddress)
        {
            foreach (FileDescriptorProto file in files)
            {
                foreach (ServiceDescriptorProto service in file.Services)
                {
                    GrpcService grpcService = new GrpcService
                    {
                        Name = service.Name,
                    };

                    foreach (MethodDescriptorProto method in service.Methods.Where(method => !method.ClientStreaming && !method.ServerStreaming))
                    {
                        GrpcMethod grpcMethod = new GrpcMethod
                        {
                            Name = method.Name,
                            GrpcServiceName = grpcService.Name,
                            IsClientStreaming = method.ClientStreaming,
                            IsServerStreaming = method.ServerStreaming,
                            Input = GetInput(grpcServiceInformation, method.InputType),
                            Output = GetInput(grpcServiceInformation, method.OutputType),
                            DefaultAddress = defaultAddress,
                        };

                        grpcService.Methods.Add(grpcMethod);
                    }

                    grpcServiceInformation.Services.Add(grpcService);
                }
            }
        }

        /// <summary>
        /// Fields inside a oneof named "subtype" are not kept as properties; instead, ReadEntity
        /// queues them as (owner name, property) pairs. After each top-level message, any of its
        /// nested types whose name equals a queued property's Type gets the owner as BaseClass.
        /// Example: Shape with oneof subtype { Circle circle = 1; } queues ("Shape", circle), whose
        /// Type resolves to "Circle". Only one level of nesting is visited.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadEntities(GrpcServiceInformation grpcServiceInformation, List<FileDescriptorProto> files)
        {
            // Tuple holding the owning entity name and the sub-type property
            List<Tuple<string, GrpcProperty>> oneOfPropertyTuples = new List<Tuple<string, GrpcProperty>>();

            foreach (FileDescriptorProto file in files)
            {
                foreach (DescriptorProto message in file.MessageTypes)
                {
                    GrpcEntity grpcEntity = ReadEntity(grpcServiceInformation, message, oneOfPropertyTuples);

                    foreach (DescriptorProto descriptorProto in message.NestedTypes)
                    {
                        GrpcEntity nestedGrpcEntity = ReadEntity(grpcServiceInformation, descriptorProto, oneOfPropertyTuples);
                        grpcEntity.NestedTypes.Add(nestedGrpcEntity);
                    }

                    // The list is shared across messages, so pairs queued by earlier messages are
                    // also checked against this message's nested types.
                    foreach (Tuple<string, GrpcProperty> tuple in oneOfPropertyTuples)
                    {
                        foreach (GrpcEntity grpcEntityNestedType in grpcEntity.NestedTypes.Where(entity => entity.Name.Equals(tuple.Item2.Type)))
                        {
                            grpcEntityNestedType.BaseClass = tuple.Item1;
                        }
                    }

                    grpcServiceInformation.Entities.Add(grpcEntity);
                }
            }

            // Top-level entities are matched only after every file is read, so a subtype declared
            // later, or in another file, still receives its BaseClass.
            foreach (Tuple<string, GrpcProperty> tuple in oneOfPropertyTuples)
            {
                foreach (GrpcEntity grpcEntity in grpcServiceInformation.Entities.Where(entity => entity.Name.Equals(tuple.Item2.Type)))
                {
                    grpcEntity.BaseClass = tuple.Item1;
                }
            }
        }

        /// <summary>
        /// Oneof declarations are read before fields because the subtype test indexes
        /// OneOfDeclarations by each field's OneOfIndex. Extensions, enums, reserved and extension
        /// ranges, and reserved names are then copied onto the entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcEntity ReadEntity(GrpcServiceInformation grpcServiceInformation, DescriptorProto descriptorProto, List<Tuple<string, GrpcProperty>> propertyBaseTypeTuples)
        {
            GrpcEntity grpcEntity = new GrpcEntity
            {
                Name = descriptorProto.Name,
                TargetNamespace = grpcServiceInformation.ServiceNamespace,
            };

            foreach (OneofDescriptorProto oneOfDecl in descriptorProto.OneofDecls)
            {
                GrpcOneOfDeclaration grpcOneOfDeclaration = ReadOneOfDeclaration(oneOfDecl);
                grpcEntity.OneOfDeclarations.Add(grpcOneOfDeclaration);
            }

            foreach (FieldDescriptorProto fieldProto in descriptorProto.Fields)
            {
                GrpcProperty grpcProperty = ReadProperty(fieldProto);

                // The name test ignores case, so "SubType" or "SUBTYPE" also routes the field into
                // the base-type list.
                if (grpcProperty.OneOfIndex >= 0 &&
                    grpcEntity.OneOfDeclarations[grpcProperty.OneOfIndex].Name.Equals("subtype", StringComparison.OrdinalIgnoreCase))
                {
                    propertyBaseTypeTuples.Add(Tuple.Create(grpcEntity.Name, grpcProperty));
                }
                else
                {
                    grpcEntity.Properties.Add(grpcProperty);
                }
            }

            foreach (FieldDescriptorProto fieldProto in descriptorProto.Extensions)
            {
                GrpcProperty grpcProperty = ReadProperty(fieldProto);
                grpcEntity.Extensions.Add(grpcProperty);
            }

            foreach (EnumDescriptorProto enumDescriptorProto in descriptorProto.EnumTypes)
            {
                GrpcEnum grpcEnum = ReadEnum(grpcServiceInformation, enumDescriptorProto);
                grpcEntity.Enums.Add(grpcEnum);
            }

            foreach (DescriptorProto.ReservedRange reservedNameProto in descriptorProto.ReservedRanges)
            {
                GrpcReservedRange grpcReservedRange = ReadReservedName(reservedNameProto);
                grpcEntity.ReservedRanges.Add(grpcReservedRange);
            }

            foreach (DescriptorProto.ExtensionRange extensionRangeProto in descriptorProto.ExtensionRanges)
            {
                GrpcExtensionRange grpcExtensionRange = ReadExtensionRange(extensionRangeProto);
                grpcEntity.ExtensionRanges.Add(grpcExtensionRange);
            }

            grpcEntity.ReservedNames.AddRange(descriptorProto.ReservedNames);

            return grpcEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcProperty ReadProperty(FieldDescriptorProto field)
        {
            // Message fields and extensions share the same mapping.
            return ReadExtension(field);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcOneOfDeclaration ReadOneOfDeclaration(OneofDescriptorProto oneofDescriptorProto)
        {

            return new GrpcOneOfDeclaration
            {
                Name = oneofDescriptorProto.Name
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcReservedRange ReadReservedName(DescriptorProto.ReservedRange reservedRange)
        {
            return new GrpcReservedRange
            {
                Start = reservedRange.Start,
                End = reservedRange.End
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcExtensionRange ReadExtensionRange(DescriptorProto.ExtensionRange extensionRange)
        {
            return new GrpcExtensionRange
            {
                Start = extensionRange.Start,
                End = extensionRange.End
            };
        }

        /// <summary>
        /// Strips a package prefix, so ".shop.v1.GetUserRequest" becomes "GetUserRequest". It then
        /// looks for a top-level entity first and a top-level enum second, both matched by name
        /// ignoring case. With no match, it returns a property whose only set value is Name
        /// "UnknownType".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GrpcProperty GetInput(GrpcServiceInformation grpcServiceInformation, string input)
        {
            string type = input;

            if (type.Contains("."))
            {
                type = type.Split('.').Last();
            }

            bool isNullable = false;
            // Passing the message type index means well-known wrapper names become their C#
            // primitives and other names come back unchanged.
            string typeName = GrpcTypeResolver.Resolve(type, (int)FieldDescriptorProto.Type.TypeMessage, ref isNullable);

            GrpcEntity entity = grpcServiceInformation.Entities.FirstOrDefault(grpcEntity => grpcEntity.Name.Equals(type, StringComparison.OrdinalIgnoreCase));

            if (entity != null)
            {
                return new GrpcProperty
                {
                    Name = entity.Name,
                    VariableName = NamingHelper.ToVariableName(entity.Name),
                    TypeIndex = (int)FieldDescriptorProto.Type.TypeMessage,
                    TypeName = type,
                    Type = typeName,
                    IsNullable = isNullable,
                };
            }
            else
            {
                GrpcEnum enumEntity = grpcServiceInformation.Enums.FirstOrDefault(grpcEnum => grpcEnum.Name.Equals(type, StringComparison.OrdinalIgnoreCase));

                if (enumEntity != null)
                {
                    return new GrpcProperty
                    {
                        Name = enumEntity.Name,
                        VariableName = NamingHelper.ToVariableName(enumEntity.Name),
                        TypeIndex = (int)FieldDescriptorProto.Type.TypeMessage,
                        TypeName = type,
                        Type = typeName,
                        IsNullable = isNullable,
                    };
                }
            }

            return new GrpcProperty()
            {
                Name = "UnknownType"
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetName(FileDescriptorProto file)
        {
            return file.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetServiceNamespace(FileDescriptorProto file)
        {
            // Precedence runs csharp_namespace, then package, then the PHP, Go, Java and Ruby
            // options, and finally a fixed URI literal. Example: package "shop.v1" with no
            // csharp_namespace gives "shop.v1".
            string value = file.Options?.CsharpNamespace ?? string.Empty;

            if (value.IsNotEmpty()) { return value; }
            if (file.Package.IsNotEmpty()) { value = file.Package; return value; }
            // The ?. with == true treats missing Options as no match instead of throwing.
            if (file.Options?.PhpNamespace.IsNotEmpty() == true) { value = file.Options.PhpNamespace; return value; }
            if (file.Options?.GoPackage.IsNotEmpty() == true) { value = file.Options.GoPackage; return value; }
            if (file.Options?.JavaPackage.IsNotEmpty() == true) { value = file.Options.JavaPackage; return value; }
            if (file.Options?.RubyPackage.IsNotEmpty() == true) { value = file.Options.RubyPackage; return value; }

            return "http://tempuri.org/";
        }
        #endregion
    }
}
