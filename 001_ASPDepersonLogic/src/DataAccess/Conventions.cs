/*
 * Builds the FluentNHibernate conventions that shape the database schema from entity classes and
 * their data-annotation attributes. SetupConventions registers one convention for each mapping
 * kind: many-to-many, class, property, one-to-many and reference. Those conventions use
 * GetMemberInfo and GetAttribute to read attributes, and they use GetTableName to build
 * foreign-key names. GetTableName strips "Entity", lowercases the name and passes it to GetDbName,
 * which shortens names over 30 characters by running ShortName on some underscore-separated parts.
 * Classes and both collection kinds share the same batchSize.
 */
using System;
using System.Dynamic;
using FluentNHibernate.Cfg;
using FluentNHibernate.Conventions.Helpers;
using FluentNHibernate.Conventions.Instances;
using System.Linq;
using System.Reflection;
using FluentNHibernate.Conventions.Inspections;
using System.Text.RegularExpressions;

namespace ASP.Deperson.Logic.DataAccess
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Reflection;
    using FluentNHibernate;
    using FluentNHibernate.Conventions;
    using FluentNHibernate.Conventions.Helpers;
    using FluentNHibernate.Conventions.Instances;
    using FluentNHibernate.Conventions.Inspections;

    /// <summary>
    /// Conventions
    /// </summary>
    public static class Conventions
    {
        /// <summary>
        /// SetupConventions
        /// </summary>
        /// <param name="m">mapping config példány</param>
        /// <param name="batchSize"> output mennyisége indexelve </param>
        public static void SetupConventions(MappingConfiguration m, int batchSize)
        {
            m.FluentMappings.Conventions.Setup(x =>
            {
                // AutoImport.Never stops NHibernate from registering unqualified class names for
                // queries, so queries must use fully qualified entity names.
                x.Add(AutoImport.Never());
            });

            m.FluentMappings.Conventions.Add(
                ConventionBuilder.HasManyToMany
                .Always(x =>
                {
                    // Lets NHibernate load up to batchSize uninitialized collections of this kind
                    // in one query.
                    x.BatchSize(batchSize);
                    // The key side combines the join table name with the owning entity's table
                    // name, e.g. owner DepersonTableEntity gives FK_<join table>_depersontable.
                    x.Key.ForeignKey($"FK_{x.TableName}_{GetTableName(x.Key.EntityType.Name)}");
                    x.Relationship.ForeignKey($"FK_{x.TableName}_{GetTableName(x.Relationship.StringIdentifierForModel)}");
                }));

            m.FluentMappings.Conventions.Add(
                ConventionBuilder.Class
                .Always(x =>
                {
                    x.BatchSize(batchSize);
                }));

            m.FluentMappings.Conventions.Add(
                ConventionBuilder.Property
                .Always(x =>
                {
                    // Properties of classes whose name ends in Ref get none of the settings below:
                    // no lowercase column, nullability, length or bool default.
                    if (x.EntityType.Name.EndsWith("Ref"))
                    {
                        return;
                    }

                    // The column name is the lowercased property name, e.g. OriginalValue maps to
                    // originalvalue.
                    x.Column(x.Name.ToLower());

                    // Attributes come from the member GetMemberInfo picks, so a property declared
                    // on an interface still yields the implementing class's attributes.
                    var info = GetMemberInfo(x);

                    if (info.GetAttribute<RequiredAttribute>() != null)
                    {
                        x.Not.Nullable();
                    }

                    var strLength = info.GetAttribute<StringLengthAttribute>();
                    if (strLength != null)
                    {
                        // For example, Code on DepersonDataSourceEntity has StringLength(64), so
                        // its column length is 64; MinimumLength is not used.
                        x.Length(strLength.MaximumLength);
                    }

                    // bool columns are NOT NULL with the literal default "false", whether or not
                    // they carry Required.
                    if (x.Property.PropertyType == typeof(bool))
                    {
                        x.Default("false");
                        x.Not.Nullable();
                    }
                }));

            m.FluentMappings.Conventions.Add(
                ConventionBuilder.HasMany
                .Always(x =>
                {
                    x.BatchSize(batchSize);
                    // The generic arity suffix "`1" is removed from the key type name before
                    // GetTableName, so a key type named Foo`1 contributes foo.
                    x.Key.ForeignKey($"FK_{GetTableName(x.ChildType.Name)}_{GetTableName(x.Key.EntityType.Name.Replace("`1", ""))}");
                }));

            m.FluentMappings.Conventions.Add(
                ConventionBuilder.Reference
                .Always(x =>
                {
                    // Unlike the property convention, this reads the attribute straight from the
                    // member, without GetMemberInfo's interface lookup.
                    if (x.Property.MemberInfo.GetAttribute<RequiredAttribute>() != null)
                    {
                        x.Not.Nullable();
                    }

                    // Example: DataSource on DepersonTableEntity is Required, so it becomes a
                    // non-null reference with key FK_depersontable_datasource; the property name
                    // is only lowercased, not shortened.
                    x.ForeignKey($"FK_{GetTableName(x.EntityType.Name)}_{x.Name.ToLower()}");
                }));
        }

        /// <summary>
        /// Tábla név generálása az enytitásból.
        /// </summary>
        /// <param name="className">entitás</param>
        /// <returns>string: Adatbázis tábla</returns>
        private static string GetTableName(string className)
        {
            // Replace removes every occurrence of "Entity", not only a suffix, and runs before
            // lowercasing, so the match is case-sensitive: DepersonTableEntity becomes
            // depersontable.
            return GetDbName(
                className
                .Replace("Entity", "")
                .ToLower());
        }

        /// <summary>
        /// IPropertyInstance paraméterből kiolvasása a member info-t.
        /// </summary>
        /// <param name="prop">modellben regisztrált property</param>
        /// <returns>attribute-hoz tartozó member info</returns>
        private static MemberInfo GetMemberInfo(IPropertyInstance prop)
        {
            // For an interface-declared property, the entity type's public property with the same
            // name is looked up; the result is null if there is none.
            if (prop.Property.DeclaringType.IsInterface)
            {
                return prop.EntityType.GetProperties().FirstOrDefault(x => x.Name == prop.Property.MemberInfo.Name);
            }
            return prop.Property.MemberInfo;
        }

        /// <summary>
        /// Custom attribute keresés
        /// </summary>
        /// <typeparam name="T">attribute típusa</typeparam>
        /// <param name="member">member info</param>
        /// <param name="inherit">öröklődés</param>
        /// <returns>T: generikus attribute-ot térít vissza</returns>
        public static T GetAttribute<T>(this MemberInfo member, bool inherit = false)
            where T : Attribute
        {
            // SingleOrDefault gives null when the attribute is absent and throws
            // InvalidOperationException if the member carries more than one attribute of type T.
            return member.GetCustomAttributes(inherit).OfType<T>().SingleOrDefault();
        }

        /// <summary>
        /// Adatbázis tábla név generálása, tábla név hosszának vizsgálata és csonkolása oracle 30 karakteres belépési limit miatt.
        /// </summary>
        /// <param name="name">adatbázis tábla név</param>
        /// <returns>string: névérték</returns>
        public static string GetDbName(this string name)
        {
            string result = name;
            // Names of 30 characters or fewer pass through untouched. Longer names are shortened
            // only if they have two to four underscore-separated parts; otherwise they come back
            // unchanged.
            if (name.Length > 30)
            {
                string[] split = name.Split('_');

                if (split.Length == 2)
                {
                    // Example: depersondatasource_originalvaluetype has 36 characters, and
                    // shortening its first part gives dprsndtsrc_originalvaluetype, with 28.
                    split[0] = ShortName(split[0]);
                }
                else if (split.Length == 3)
                {
                    // With three parts, only the middle one is shortened.
                    split[1] = ShortName(split[1]);
                }
                else if (split.Length == 4)
                {
                    split[1] = ShortName(split[1]);
                    split[2] = ShortName(split[2]);

                    // The last part is cut only if the joined name still exceeds 30 after both
                    // middle parts are shortened; the first part is never cut.
                    if (string.Join("_", split).Length > 30)
                    {
                        split[3] = ShortName(split[3]);
                    }
                }

                result = string.Join("_", split);
            }
            return result;
        }

        /// <summary>
        /// ShortName
        /// </summary>
        /// <param name="name">name paraméter</param>
        /// <returns>rövidített name.</returns>
        private static string ShortName(string name)
        {
            // Keeps only the uppercase letters, e.g. DataSource gives DS. Names coming through
            // GetTableName are already lowercased, so they always take the vowel-removal path.
            string result = new string(name.ToCharArray().Where(x => char.IsUpper(x)).ToArray());

            if (result == string.Empty)
            {
                // Removes every vowel run, e.g. datasource becomes dtsrc; a part made only of
                // vowels becomes empty.
                result = Regex.Replace(name, @"[aAeEiIoOuU]+", "");
            }

            return result;
        }
    }
}
