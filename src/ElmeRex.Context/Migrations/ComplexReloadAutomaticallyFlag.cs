/*
 * Adds a non-nullable boolean ReloadAutomatically column to the VideoComplex table with a default
 * of true, and removes it again on rollback. Entity Framework Core runs Up when the database moves
 * forward past this migration and Down when it moves back before it. BuildTargetModel records the
 * whole entity model as it stands once Up has run. In that model, video complexes of two kinds
 * share one table split by a type discriminator. Per-kind state tables and a log table hang off
 * that table by foreign keys, and two lookup tables are seeded with fixed rows.
 */
using System;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ElmeRex.Context.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to ElmeRexContext. The Migration attribute
    /// supplies the identifier whose leading timestamp orders it among the other migrations, and
    /// changing that identifier makes an already migrated database treat it as not yet applied.
    /// </summary>
    [DbContext(typeof(ElmeRexContext))]
    [Migration("20200706140047_ComplexReloadAutomaticallyFlag")]
    public class ComplexReloadAutomaticallyFlag : Migration
    {
        /// <summary>
        /// Applies the schema change; it runs only when this migration's identifier is absent from
        /// the database's migration history.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, every row already in VideoComplex receives the
            // default of true when the column is added, so existing complexes start with automatic
            // reload on.
            migrationBuilder.AddColumn<bool>(
                name: "ReloadAutomatically",
                table: "VideoComplex",
                nullable: false,
                defaultValue: true);
        }

        /// <summary>
        /// Reverses Up so that rolling back restores the VideoComplex schema that the preceding
        /// migrations produced.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ReloadAutomatically value; applying Up
            // again afterwards resets all rows to true.
            migrationBuilder.DropColumn(
                name: "ReloadAutomatically",
                table: "VideoComplex");
        }

        /// <summary>
        /// Describes the full model after this migration; the column types given here are the store
        /// types recorded for each property.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Each Bsp state row is keyed by the pair RequestId and ComplexId, so one request
            // holds at most one row per complex while the same RequestId repeats across complexes.
            modelBuilder.Entity("ElmeRex.Context.Models.BspComplexStateModel", b =>
                {
                    b.Property<long>("RequestId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ComplexId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CameraMode")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("DateTime")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsCameraPingSuccess")
                        .HasColumnType("INTEGER");

                    b.HasKey("RequestId", "ComplexId");

                    // ComplexId gets its own index because it is the second column of the
                    // composite key, so the key alone does not serve lookups by complex.
                    b.HasIndex("ComplexId");

                    b.ToTable("BspComplexState");
                });

            // Piran state rows use the same composite key and ComplexId index as Bsp state rows,
            // but they carry controller, heating, lighting, power and temperature flags plus an
            // integer Temperature reading.
            modelBuilder.Entity("ElmeRex.Context.Models.PiranComplexStateModel", b =>
                {
                    b.Property<long>("RequestId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ComplexId")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("DateTime")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsCameraPingSuccess")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsControllerResponded")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsGlassHeaterSwitchOn")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsHeaterNormal")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsHeaterSwitchOn")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsLightSwitchOn")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsPowerSuplySwitchOn")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTemperatureGreaterNormal")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTemperatureLessNormal")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Temperature")
                        .HasColumnType("INTEGER");

                    b.HasKey("RequestId", "ComplexId");

                    b.HasIndex("ComplexId");

                    b.ToTable("PiranComplexState");
                });

            // SecureObject keeps a nullable DateDeleted alongside IsActive; the model itself
            // enforces no link between the two.
            modelBuilder.Entity("ElmeRex.Context.Models.SecureObjectModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("DateDeleted")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("SecureObject");
                });

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogMessageModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Message")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("VideoComplexLogMessage");

                    // Seeds the message lookup with fixed Ids 1 to 12, which VideoComplexLog rows
                    // reference through MessageId. Changing a seeded Id changes which message
                    // existing log rows point to. Ids 10 and 12 carry identical text, so only the
                    // Id tells them apart.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            Message = "Восстановилось питание видеокомплекса"
                        },
                        new
                        {
                            Id = 2,
                            Message = "Пропало питание видеокомплекса"
                        },
                        new
                        {
                            Id = 3,
                            Message = "Восстановилось соединение с контроллером"
                        },
                        new
                        {
                            Id = 4,
                            Message = "Пропало соединение с контроллером"
                        },
                        new
                        {
                            Id = 5,
                            Message = "Восстановилось соединение с камерой"
                        },
                        new
                        {
                            Id = 6,
                            Message = "Пропало соединение с камерой"
                        },
                        new
                        {
                            Id = 7,
                            Message = "Обогрев работает исправно"
                        },
                        new
                        {
                            Id = 8,
                            Message = "Обогрев работает неисправно"
                        },
                        new
                        {
                            Id = 9,
                            Message = "Температура поднялась выше нормы"
                        },
                        new
                        {
                            Id = 10,
                            Message = "Температура в норме"
                        },
                        new
                        {
                            Id = 11,
                            Message = "Температура упала ниже нормы"
                        },
                        new
                        {
                            Id = 12,
                            Message = "Температура в норме"
                        });
                });

            // Each log row ties a timestamp to one seeded message and one video complex, both
            // required, and separate indexes on MessageId and VideoComplexId serve lookups by
            // either.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("DateTime")
                        .HasColumnType("TEXT");

                    b.Property<int>("MessageId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("VideoComplexId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("MessageId");

                    b.HasIndex("VideoComplexId");

                    b.ToTable("VideoComplexLog");
                });

            // One table holds both kinds of video complex. Columns declared only on a derived
            // type, such as the controller network settings, exist on every row and stay null for
            // rows of the other kind.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CameraIp")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateDeleted")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // With ValueGeneratedOnAdd and a default of true, Entity Framework leaves this
                    // column out of an insert when the property holds the CLR default false. The
                    // database default then applies and the row is stored as true, while a value
                    // of true is written as given.
                    b.Property<bool>("ReloadAutomatically")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<int>("SecureObjectId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("VideoComplexTypeId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("SecureObjectId");

                    b.HasIndex("VideoComplexTypeId");

                    b.ToTable("VideoComplex");

                    // VideoComplexTypeId is both the discriminator that picks each row's CLR type
                    // and the foreign key to VideoComplexType. A row's type Id therefore decides
                    // which derived model it loads as.
                    b.HasDiscriminator<int>("VideoComplexTypeId");
                });

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexTypeModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("VideoComplexType");

                    // Seeded type Ids 1 and 2 match the discriminator values set below: 1 for
                    // PiranVideoComplexModel and 2 for BspVideoComplexModel. A complex of either
                    // kind thus refers to a seeded type row.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            Name = "УСВК-0-220"
                        },
                        new
                        {
                            Id = 2,
                            Name = "УПВК-0-220"
                        });
                });

            // Bsp complexes add no columns of their own and differ from the base only by
            // discriminator value 2.
            modelBuilder.Entity("ElmeRex.Context.Models.BspVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    b.HasDiscriminator().HasValue(2);
                });

            modelBuilder.Entity("ElmeRex.Context.Models.PiranVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    // The three controller settings are plain strings mapped to TEXT, and the
                    // model imposes no format on them.
                    b.Property<string>("ControllerGateway")
                        .HasColumnType("TEXT");

                    b.Property<string>("ControllerIp")
                        .HasColumnType("TEXT");

                    b.Property<string>("ControllerNetMask")
                        .HasColumnType("TEXT");

                    // Piran complexes are stored with discriminator value 1, matching seeded type
                    // Id 1.
                    b.HasDiscriminator().HasValue(1);
                });

            modelBuilder.Entity("ElmeRex.Context.Models.BspComplexStateModel", b =>
                {
                    // The Complex navigation is typed to the Bsp model. The required foreign key
                    // with cascade delete removes a complex's Bsp state rows when that complex is
                    // deleted.
                    b.HasOne("ElmeRex.Context.Models.BspVideoComplexModel", "Complex")
                        .WithMany()
                        .HasForeignKey("ComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ElmeRex.Context.Models.PiranComplexStateModel", b =>
                {
                    // Same arrangement for Piran state rows: they are deleted together with their
                    // Piran complex.
                    b.HasOne("ElmeRex.Context.Models.PiranVideoComplexModel", "Complex")
                        .WithMany()
                        .HasForeignKey("ComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogModel", b =>
                {
                    // Cascade here runs from the message lookup to the logs, so deleting a seeded
                    // message row deletes every log entry that uses it.
                    b.HasOne("ElmeRex.Context.Models.VideoComplexLogMessageModel", "Message")
                        .WithMany()
                        .HasForeignKey("MessageId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a video complex likewise deletes its log entries, so a complex's
                    // history goes with it.
                    b.HasOne("ElmeRex.Context.Models.VideoComplexModel", "VideoComplex")
                        .WithMany()
                        .HasForeignKey("VideoComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    // SecureObject exposes a VideoComplexes collection. Deleting a secure object
                    // cascades to its complexes and from them on to their log and state rows.
                    b.HasOne("ElmeRex.Context.Models.SecureObjectModel", "SecureObject")
                        .WithMany("VideoComplexes")
                        .HasForeignKey("SecureObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a VideoComplexType row cascades to every complex of that type and
                    // onward through the same chain of logs and state rows.
                    b.HasOne("ElmeRex.Context.Models.VideoComplexTypeModel", "VideoComplexType")
                        .WithMany()
                        .HasForeignKey("VideoComplexTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
