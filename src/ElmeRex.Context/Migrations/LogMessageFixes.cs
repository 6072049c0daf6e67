/*
 * Changes the stored text of four seeded rows in the VideoComplexLogMessage table and records the
 * model the context has once that change is applied. Up rewrites the Message column of rows 1, 2,
 * 10 and 12 by key. Down writes back the earlier text for the same four keys, so running Up and
 * then Down leaves those rows as they were. BuildTargetModel describes every entity, key, index,
 * relation and seed row as of this migration. EF Core compares that description with the current
 * model to work out what a later migration has to change.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ElmeRex.Context;
using System;

namespace ElmeRex.Context.Migrations
{
    /// <summary>
    /// These attributes bind the migration to ElmeRexContext and give it the identifier that EF
    /// Core orders migrations by and records in its history table once Up has run.
    /// </summary>
    [DbContext(typeof(ElmeRexContext))]
    [Migration("20200407165530_LogMessageFixes")]
    public class LogMessageFixes : Migration
    {
        /// <summary>
        /// Each call below issues one update keyed on Id and touches only the Message column.
        /// UpdateData never inserts, so the four rows must already exist from an earlier
        /// migration's seed data.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The new text for rows 1 and 2 equals the HasData entries with Id 1 and 2 in
            // BuildTargetModel, which keeps the snapshot and the database in step.
            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 1,
                column: "Message",
                value: "Восстановилось питание видеокомплекса");

            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 2,
                column: "Message",
                value: "Пропало питание видеокомплекса");

            // After this call and the next one, rows 10 and 12 hold identical text. Only the Id,
            // which log rows store as MessageId, still tells the two events apart.
            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 10,
                column: "Message",
                value: "Температура в норме");

            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 12,
                column: "Message",
                value: "Температура в норме");
        }

        /// <summary>
        /// Down undoes Up key for key by writing back the values that were stored before it. It has
        /// to remain the exact inverse of Up, or reverting and reapplying would leave different
        /// text behind.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 1,
                column: "Message",
                value: "Восстановилось питания видеокомплекса");

            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 2,
                column: "Message",
                value: "Пропало питание видеокоплекса");

            // Rows 10 and 12 get two different texts back here, undoing the shared text that Up
            // gave them.
            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 10,
                column: "Message",
                value: "Температура опустилась до нормы");

            migrationBuilder.UpdateData(
                table: "VideoComplexLogMessage",
                keyColumn: "Id",
                keyValue: 12,
                column: "Message",
                value: "Температура поднялась до нормы");
        }

        /// <summary>
        /// Describes the whole model as it stands after Up, entity by entity. EF Core only reads
        /// this description and never runs it against the database. Its VideoComplexLogMessage seed
        /// values match what Up writes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the EF Core version that produced this model description.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

            // Every entity here maps DateTime and DateTime? to TEXT columns and bool and int to
            // INTEGER columns, so values are stored in those two forms.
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

                    // The composite key allows one state row per complex per request. ComplexId is
                    // the second key column, so the separate index on it serves lookups and
                    // cascades by complex.
                    b.HasKey("RequestId", "ComplexId");

                    b.HasIndex("ComplexId");

                    b.ToTable("BspComplexState");
                });

            // Piran state rows use the same key and index layout as Bsp state rows. They add
            // controller, heater, light, power and temperature flags, plus an integer Temperature.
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

            // Deleting a SecureObject row cascades to its video complexes, and from there to their
            // log and state rows, through the relations configured at the end.
            modelBuilder.Entity("ElmeRex.Context.Models.SecureObjectModel", b =>
                {
                    // The database assigns Id on insert; seed rows in other entities supply their
                    // Id explicitly instead.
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

                    // Seed entries need explicit Ids because EF Core diffs them by key against the
                    // next model. For example, if a later model changes the Message for Id 10, the
                    // next migration emits one UpdateData for Id 10, like the calls in Up.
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

            // Each log row links one video complex to one message through MessageId and
            // VideoComplexId, and both are indexed for the foreign keys configured below.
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

            // A single VideoComplex table holds both kinds of complex. VideoComplexTypeId acts as
            // the discriminator and also as a foreign key to VideoComplexType.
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

                    b.Property<int>("SecureObjectId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("VideoComplexTypeId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("SecureObjectId");

                    b.HasIndex("VideoComplexTypeId");

                    b.ToTable("VideoComplex");

                    // The discriminator values set below are 1 for PiranVideoComplexModel and 2
                    // for BspVideoComplexModel. These are the same numbers as the two seeded
                    // VideoComplexType rows, so every subtype row also satisfies the required
                    // foreign key.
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

                    // Ids 1 and 2 must stay as seeded, because the discriminator values in this
                    // model point at them.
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

            // Bsp complexes add no columns. A VideoComplex row with VideoComplexTypeId 2 is read
            // back as BspVideoComplexModel.
            modelBuilder.Entity("ElmeRex.Context.Models.BspVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    b.HasDiscriminator().HasValue(2);
                });

            // Piran complexes add three controller network columns to the shared VideoComplex
            // table. Rows of the other subtype have no values in them.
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

            // Each state entity is tied to its own complex subtype through the navigation Complex,
            // using a required, cascading foreign key on ComplexId. Deleting a complex removes its
            // state rows.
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

            // A log row requires both its message and its complex, and deleting either one
            // cascades. For example, removing message row 10 would delete every log entry whose
            // MessageId is 10.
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

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    // Only SecureObject exposes a reverse collection, VideoComplexes; the other
                    // relations in this model have no inverse navigation.
                    b.HasOne("ElmeRex.Context.Models.SecureObjectModel", "SecureObject")
                        .WithMany("VideoComplexes")
                        .HasForeignKey("SecureObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a VideoComplexType row cascades to every complex of that type, and
                    // from there to their log and state rows.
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
