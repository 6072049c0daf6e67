using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ElmeRex.Context;

namespace ElmeRex.Context.Migrations
{
    [DbContext(typeof(ElmeRexContext))]
    [Migration("20200217200711_InitialCreate")]
    partial class InitialCreate
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.1");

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

                    b.HasIndex("ComplexId");

                    b.ToTable("BspComplexState");
                });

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

            modelBuilder.Entity("ElmeRex.Context.Models.SecureObjectModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    b.HasData(
                        new
                        {
                            Id = 1,
                            Message = "Восстановилось питания видеокомплекса"
                        },
                        new
                        {
                            Id = 2,
                            Message = "Пропало питание видеокоплекса"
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
                            Message = "Температура опустилась до нормы"
                        },
                        new
                        {
                            Id = 11,
                            Message = "Температура упала ниже нормы"
                        },
                        new
                        {
                            Id = 12,
                            Message = "Температура поднялась до нормы"
                        });
                });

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

            modelBuilder.Entity("ElmeRex.Context.Models.VideoComplexModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("CameraIp")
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

            modelBuilder.Entity("ElmeRex.Context.Models.BspVideoComplexModel", b =>
                {
                    b.HasBaseType("ElmeRex.Context.Models.VideoComplexModel");

                    b.HasDiscriminator().HasValue(2);
                });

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
