// Stand-in for the Oracle client's Entity Framework 6 provider: EF command trees become PostgreSQL SQL
// run through the Oracle client stand-in, which hands on to Npgsql/PostgreSQL.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Oracle.ManagedDataAccess.EntityFramework
{
    /// <summary>
    /// Acts as the EF6 provider services: each command tree goes to a new SqlGenerator, whose
    /// command becomes the command definition, and every manifest token gets one shared manifest
    /// built from inline PostgreSQL type names.
    /// </summary>
    public sealed class EFOracleProviderServices : DbProviderServices
    {
        public static readonly EFOracleProviderServices Instance = new EFOracleProviderServices();
        static readonly DbProviderManifest Manifest = new OracleProviderManifest();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree) => CreateCommandDefinition(new SqlGenerator().Command(tree));
        /// <summary>
        /// A fixed token whatever the connection, where the Oracle provider derives it from the
        /// server version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "15";
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Manifest;
        // The tables are made by the program's schema.sql, not by Code First.
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => true;
        /// <summary>
        /// Empty, so nothing is created here, while the Oracle provider creates the model's tables
        /// for Code First.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) { }
        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) { }
    }

    sealed class OracleProviderManifest : DbXmlEnabledProviderManifest
    {
        const string Types = @"<ProviderManifest Namespace='Oracle' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>
<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/><Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
<Type Name='varchar' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength Minimum='1' Maximum='10485760' DefaultValue='10485760' Constant='false'/><Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
<Type Name='int4' PrimitiveTypeKind='Int32'/><Type Name='int8' PrimitiveTypeKind='Int64'/><Type Name='int2' PrimitiveTypeKind='Int16'/><Type Name='byte' PrimitiveTypeKind='Byte'/>
<Type Name='numeric' PrimitiveTypeKind='Decimal'><FacetDescriptions><Precision Minimum='1' Maximum='255' DefaultValue='18' Constant='false'/><Scale Minimum='0' Maximum='255' DefaultValue='2' Constant='false'/></FacetDescriptions></Type>
<Type Name='bool' PrimitiveTypeKind='Boolean'/><Type Name='float8' PrimitiveTypeKind='Double'/><Type Name='float4' PrimitiveTypeKind='Single'/><Type Name='uuid' PrimitiveTypeKind='Guid'/>
<Type Name='timestamp' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false'/></FacetDescriptions></Type>
<Type Name='bytea' PrimitiveTypeKind='Binary'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>
</Types></ProviderManifest>";

        public OracleProviderManifest() : base(XmlReader.Create(new StringReader(Types))) { }

        /// <summary>
        /// Null for every information type, unlike the Oracle provider, which supplies store schema
        /// XML for EF tooling.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => null;
        public override bool SupportsInExpression() => true;

        static bool Has(TypeUsage t, string facet, out object value)
        {
            value = t.Facets.TryGetValue(facet, false, out var f) && !f.IsUnbounded ? f.Value : null;
            return value != null;
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var names = StoreTypeNameToStorePrimitiveType;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return Has(edmType, "MaxLength", out var max) ? TypeUsage.CreateStringTypeUsage(names["varchar"], true, false, (int)max) : TypeUsage.CreateStringTypeUsage(names["text"], true, false);
                case PrimitiveTypeKind.Decimal:
                    return Has(edmType, "Precision", out var p) && Has(edmType, "Scale", out var s) ? TypeUsage.CreateDecimalTypeUsage(names["numeric"], (byte)p, (byte)s) : TypeUsage.CreateDecimalTypeUsage(names["numeric"]);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(names["timestamp"], null);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(names["bytea"], false);
                default: return TypeUsage.CreateDefaultTypeUsage(names[kind == PrimitiveTypeKind.Byte ? "byte" : SqlGenerator.PgType(kind)]);
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            var edm = PrimitiveType.GetEdmPrimitiveType(kind);
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return storeType.EdmType.Name == "varchar" && Has(storeType, "MaxLength", out var max) ? TypeUsage.CreateStringTypeUsage(edm, true, false, (int)max) : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.Decimal:
                    return Has(storeType, "Precision", out var p) && Has(storeType, "Scale", out var s) ? TypeUsage.CreateDecimalTypeUsage(edm, (byte)p, (byte)s) : TypeUsage.CreateDecimalTypeUsage(edm);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }
    }
}
