/*
 * Adds one message row (Id 13) to the VideoComplexLogMessage lookup table and can remove it again.
 * Entity Framework Core calls Up when this migration is applied and Down when it is rolled back.
 * BuildTargetModel describes the whole model as it stands after this step, and its seed list
 * already includes the same Id 13 row that Up inserts. Seven entities are declared there. Bsp and
 * Piran complexes share the VideoComplex table and are told apart by VideoComplexTypeId.
 * Per-request state rows, log rows and complexes all hang off required foreign keys with cascade
 * delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace ElmeRex.Context.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to ElmeRexContext. The Migration id string fixes
    /// its place in the order migrations are applied, and it is the value recorded in the
    /// migrations history table once the migration has run.
    /// </summary>
    [DbContext(typeof(ElmeRexContext))]
    [Migration("20200706162243_AutoReloadingComplexLogType")]
    public class AutoReloadingComplexLogType : Migration
    {
        /// <summary>
        /// Inserts a single row with an explicit key. Down and the HasData seed both refer to the
        /// row by the literal 13, so the key must not be generated.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Values are matched to columns by position. Id goes to 13 and the text goes to
            // Message, so the two arrays must keep the same order and length.
            migrationBuilder.InsertData("VideoComplexLogMessage",
            new[] {"Id", "Message" },
            new object[] { 13, 
            "Автоматическая попытка перезагрузки камеры" }
            );

        }

        /// <summary>
        /// Reverses Up by deleting the row whose key is 13. Under the cascade rule this model
        /// declares for VideoComplexLog.MessageId, log rows that point at message 13 are removed
        /// with it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The arguments are the table, the key column and the key value, so only the single
            // row with Id 13 is targeted.
            migrationBuilder.DeleteData(
                "VideoComplexLogMessage",
                "Id",
                13
            );
        }

        /// <summary>
        /// Gives the full model as EF sees it after this migration, not only the change. Bools are
        /// stored as INTEGER and dates as TEXT, and several entity names appear twice: once for
        /// their columns and once more further down for their relationships.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Holds one status snapshot of a Bsp complex. The composite key permits one row per
            // complex for each RequestId.
            modelBuilder.Entity("ElmeRex.Context.Models.BspComplexStateModel", b =>
                {
                    b.Property<long>("RequestId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ComplexId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CameraMode")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("DateTime")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsCameraPingSuccess")
                        .HasColumnType("INTEGER");

                    // The key leads with RequestId, so it does not help lookups by ComplexId
                    // alone. That is why ComplexId gets its own index below.
                    b.HasKey("RequestId", "ComplexId");

                    b.HasIndex("ComplexId");

                    b.ToTable("BspComplexState");
                });

            // Has the same key shape as the Bsp state table. It adds controller, heater, light,
            // power supply and temperature flags, and an integer temperature reading.
            modelBuilder.Entity("ElmeRex.Context.Models.PiranComplexStateModel", b =>
                {
                    b.Property<long>("RequestId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ComplexId")
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("DateTime")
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

            // Rows keep a nullable DateDeleted next to a separate IsActive flag, so both have to
            // be read to know a row's status.
            modelBuilder.Entity("ElmeRex.Context.Models.SecureObjectModel", b =>
                {
                    // The database assigns Id when the row is inserted.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime?>("DateDeleted")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("SecureObject");
                });

            // Holds the message catalogue. Log rows store only a MessageId, so the texts are
            // reached through these Ids.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogMessageModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Message")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("VideoComplexLogMessage");

                    // The seed rows run from Id 1 to 13, and the row for 13 matches the values Up
                    // inserts. Ids 10 and 12 share the same text, so those two rows can only be
                    // told apart by Id.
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
                        },
                        new
                        {
                            Id = 13,
                            Message = "Автоматическая попытка перезагрузки камеры"
                        });
                });

            // Each log entry records a time, a message from the catalogue and the complex it
            // concerns. Both foreign keys are indexed for lookups by either one.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<System.DateTime>("DateTime")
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

            // Base type of a table-per-hierarchy mapping. Rows for both derived complex types live
            // in VideoComplex, and the Piran-only controller columns sit in the same table.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CameraIp")
                        .HasColumnType("TEXT");

                    b.Property<System.DateTime?>("DateDeleted")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // This column has a database default of true and is generated on add. For a
                    // new entity left at the CLR default of false, EF does not send the value, so
                    // the inserted row gets true.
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

                    // VideoComplexTypeId is both the discriminator and a required foreign key to
                    // VideoComplexType. A row's subtype value must therefore also exist as a
                    // seeded type Id.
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

                    // Seeds type Ids 1 and 2, which are the discriminator values given to the
                    // Piran and Bsp subtypes below.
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

            // Bsp complexes add no columns of their own. They are the VideoComplex rows whose
            // discriminator is 2.
            modelBuilder.Entity("ElmeRex.Context.Models.BspVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    b.HasDiscriminator().HasValue(2);
                });

            // Piran complexes are the rows with discriminator 1. They add three controller network
            // columns to the shared table.
            modelBuilder.Entity("ElmeRex.Context.Models.PiranVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    b.Property<string>("ControllerGateway")
                        .HasColumnType("TEXT");

                    b.Property<string>("ControllerIp")
                        .HasColumnType("TEXT");

                    b.Property<string>("ControllerNetMask")
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue(1);
                });

            // Bsp state rows point at the Bsp subtype, not at the base complex, and deleting that
            // complex deletes its state rows. The Piran state relationship below follows the same
            // pattern.
            modelBuilder.Entity("ElmeRex.Context.Models.BspComplexStateModel", b =>
                {
                    b.HasOne("ElmeRex.Context.Models.BspVideoComplexModel", "Complex")
                        .WithMany()
                        .HasForeignKey("ComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ElmeRex.Context.Models.PiranComplexStateModel", b =>
                {
                    b.HasOne("ElmeRex.Context.Models.PiranVideoComplexModel", "Complex")
                        .WithMany()
                        .HasForeignKey("ComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Both relationships are required with cascade delete. Removing either a catalogue
            // message or a complex removes the log rows that reference it.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexLogModel", b =>
                {
                    b.HasOne("ElmeRex.Context.Models.VideoComplexLogMessageModel", "Message")
                        .WithMany()
                        .HasForeignKey("MessageId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ElmeRex.Context.Models.VideoComplexModel", "VideoComplex")
                        .WithMany()
                        .HasForeignKey("VideoComplexId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // SecureObject is the only relationship here with a named inverse collection,
            // VideoComplexes. Deleting a secure object cascades to its complexes and from there to
            // their state and log rows.
            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    b.HasOne("ElmeRex.Context.Models.SecureObjectModel", "SecureObject")
                        .WithMany("VideoComplexes")
                        .HasForeignKey("SecureObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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
