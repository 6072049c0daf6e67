/*
 * Builds and removes the SQLite schema for secured objects, their video complexes, per-request
 * state snapshots and an event log. Up creates the tables that nothing else depends on first, then
 * VideoComplex, which references two of them, then the state and log tables that reference
 * VideoComplex, so each foreign key names a table that already exists. It then seeds fixed rows
 * for log messages and complex types and indexes every foreign-key column. Down drops the same
 * tables in reverse dependency order. The columns here match the entity model laid out in
 * BuildTargetModel in the other half of this partial class.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

namespace ElmeRex.Context.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Runs as one sequence of tables, then seed rows, then indexes; the inserts need their
        /// tables to exist, and the indexes are built over tables that already hold the seeded
        /// rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Sqlite:Autoincrement annotation makes Id an AUTOINCREMENT key, so SQLite never
            // hands out the id of a deleted row again; deleting the object with the highest id,
            // say 5, still leaves the next insert at 6.
            migrationBuilder.CreateTable(
                name: "SecureObject",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(nullable: true),
                    IsActive = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SecureObject", x => x.Id);
                });

            // Holds the fixed message texts that VideoComplexLog rows point to through MessageId;
            // rows 1 to 12 are inserted by this migration further down.
            migrationBuilder.CreateTable(
                name: "VideoComplexLogMessage",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Message = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VideoComplexLogMessage", x => x.Id);
                });

            // Its Id values double as the discriminator stored in VideoComplex.VideoComplexTypeId,
            // so the seeded rows 1 and 2 must exist before any complex row can pass the foreign
            // key check.
            migrationBuilder.CreateTable(
                name: "VideoComplexType",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VideoComplexType", x => x.Id);
                });

            // One table stores both complex subtypes: BuildTargetModel maps PiranVideoComplexModel
            // to discriminator 1 and BspVideoComplexModel to 2 through VideoComplexTypeId. The
            // three Controller columns belong only to the Piran subtype, which is why they are
            // nullable; a type 2 row leaves them null.
            migrationBuilder.CreateTable(
                name: "VideoComplex",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(nullable: true),
                    SecureObjectId = table.Column<int>(nullable: false),
                    VideoComplexTypeId = table.Column<int>(nullable: false),
                    CameraIp = table.Column<string>(nullable: true),
                    IsActive = table.Column<bool>(nullable: false),
                    ControllerGateway = table.Column<string>(nullable: true),
                    ControllerIp = table.Column<string>(nullable: true),
                    ControllerNetMask = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VideoComplex", x => x.Id);
                    // Cascade means deleting a SecureObject row removes all its complexes, and
                    // through the constraints further down also their state rows and log entries.
                    table.ForeignKey(
                        name: "FK_VideoComplex_SecureObject_SecureObjectId",
                        column: x => x.SecureObjectId,
                        principalTable: "SecureObject",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Because the discriminator is also this foreign key, a complex can only carry
                    // a type id present in VideoComplexType; deleting type row 1 would cascade to
                    // every Piran complex and everything that references it.
                    table.ForeignKey(
                        name: "FK_VideoComplex_VideoComplexType_VideoComplexTypeId",
                        column: x => x.VideoComplexTypeId,
                        principalTable: "VideoComplexType",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // RequestId carries no autoincrement annotation, so the value comes from whoever
            // inserts the row.
            migrationBuilder.CreateTable(
                name: "BspComplexState",
                columns: table => new
                {
                    RequestId = table.Column<long>(nullable: false),
                    ComplexId = table.Column<int>(nullable: false),
                    DateTime = table.Column<DateTime>(nullable: false),
                    IsCameraPingSuccess = table.Column<bool>(nullable: false),
                    CameraMode = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows one row per complex for each RequestId; writing the
                    // same complex twice under one request fails as a duplicate key, while the
                    // same complex under requests 7 and 8 gives two rows.
                    table.PrimaryKey("PK_BspComplexState", x => new { x.RequestId, x.ComplexId });
                    // The constraint only checks that ComplexId exists in VideoComplex; nothing at
                    // the table level ties it to discriminator 2, so matching the subtype rests
                    // with the code that writes these rows.
                    table.ForeignKey(
                        name: "FK_BspComplexState_VideoComplex_ComplexId",
                        column: x => x.ComplexId,
                        principalTable: "VideoComplex",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Uses the same key scheme and cascade as BspComplexState, with the controller,
            // heater, light, power and temperature readings of the Piran subtype; Temperature is a
            // plain integer column.
            migrationBuilder.CreateTable(
                name: "PiranComplexState",
                columns: table => new
                {
                    RequestId = table.Column<long>(nullable: false),
                    ComplexId = table.Column<int>(nullable: false),
                    DateTime = table.Column<DateTime>(nullable: false),
                    IsCameraPingSuccess = table.Column<bool>(nullable: false),
                    IsControllerResponded = table.Column<bool>(nullable: false),
                    IsGlassHeaterSwitchOn = table.Column<bool>(nullable: false),
                    IsHeaterNormal = table.Column<bool>(nullable: false),
                    Temperature = table.Column<int>(nullable: false),
                    IsHeaterSwitchOn = table.Column<bool>(nullable: false),
                    IsLightSwitchOn = table.Column<bool>(nullable: false),
                    IsPowerSuplySwitchOn = table.Column<bool>(nullable: false),
                    IsTemperatureGreaterNormal = table.Column<bool>(nullable: false),
                    IsTemperatureLessNormal = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PiranComplexState", x => new { x.RequestId, x.ComplexId });
                    table.ForeignKey(
                        name: "FK_PiranComplexState_VideoComplex_ComplexId",
                        column: x => x.ComplexId,
                        principalTable: "VideoComplex",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each entry links a complex to one of the seeded message ids with a timestamp; unlike
            // the state tables it has its own autoincrement Id, so one complex can log the same
            // message many times.
            migrationBuilder.CreateTable(
                name: "VideoComplexLog",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MessageId = table.Column<int>(nullable: false),
                    DateTime = table.Column<DateTime>(nullable: false),
                    VideoComplexId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VideoComplexLog", x => x.Id);
                    // Cascade here means removing a message text also deletes every log entry that
                    // used it.
                    table.ForeignKey(
                        name: "FK_VideoComplexLog_VideoComplexLogMessage_MessageId",
                        column: x => x.MessageId,
                        principalTable: "VideoComplexLogMessage",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_VideoComplexLog_VideoComplex_VideoComplexId",
                        column: x => x.VideoComplexId,
                        principalTable: "VideoComplex",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seed rows use explicit ids so they match the HasData entries in BuildTargetModel;
            // with AUTOINCREMENT, SQLite continues above the largest inserted id, so the next
            // message added gets 13.
            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 1, "Восстановилось питания видеокомплекса" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 2, "Пропало питание видеокоплекса" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 3, "Восстановилось соединение с контроллером" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 4, "Пропало соединение с контроллером" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 5, "Восстановилось соединение с камерой" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 6, "Пропало соединение с камерой" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 7, "Обогрев работает исправно" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 8, "Обогрев работает неисправно" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 9, "Температура поднялась выше нормы" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 10, "Температура опустилась до нормы" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 11, "Температура упала ниже нормы" });

            migrationBuilder.InsertData(
                table: "VideoComplexLogMessage",
                columns: new[] { "Id", "Message" },
                values: new object[] { 12, "Температура поднялась до нормы" });

            // Ids 1 and 2 match the discriminator values in BuildTargetModel, 1 for the Piran
            // subtype and 2 for the Bsp subtype.
            migrationBuilder.InsertData(
                table: "VideoComplexType",
                columns: new[] { "Id", "Name" },
                values: new object[] { 1, "УСВК-0-220" });

            migrationBuilder.InsertData(
                table: "VideoComplexType",
                columns: new[] { "Id", "Name" },
                values: new object[] { 2, "УПВК-0-220" });

            // The state tables' primary keys lead with RequestId, so they cannot serve lookups by
            // ComplexId alone; this separate index covers those lookups and the child-row search
            // SQLite makes when a VideoComplex row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_BspComplexState_ComplexId",
                table: "BspComplexState",
                column: "ComplexId");

            migrationBuilder.CreateIndex(
                name: "IX_PiranComplexState_ComplexId",
                table: "PiranComplexState",
                column: "ComplexId");

            // The remaining indexes cover each single-column foreign key, so joins from a parent
            // row and the cascade searches on delete do not scan the whole child table.
            migrationBuilder.CreateIndex(
                name: "IX_VideoComplex_SecureObjectId",
                table: "VideoComplex",
                column: "SecureObjectId");

            migrationBuilder.CreateIndex(
                name: "IX_VideoComplex_VideoComplexTypeId",
                table: "VideoComplex",
                column: "VideoComplexTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_VideoComplexLog_MessageId",
                table: "VideoComplexLog",
                column: "MessageId");

            migrationBuilder.CreateIndex(
                name: "IX_VideoComplexLog_VideoComplexId",
                table: "VideoComplexLog",
                column: "VideoComplexId");
        }

        /// <summary>
        /// Reverses Up by dropping tables that hold foreign keys before the tables they reference;
        /// dropping a table also removes its indexes and seeded rows, so no separate steps undo
        /// those.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BspComplexState");

            migrationBuilder.DropTable(
                name: "PiranComplexState");

            migrationBuilder.DropTable(
                name: "VideoComplexLog");

            // VideoComplexLogMessage can go once VideoComplexLog, the only table that referenced
            // it, is gone.
            migrationBuilder.DropTable(
                name: "VideoComplexLogMessage");

            // VideoComplex is dropped only after all three tables that reference it.
            migrationBuilder.DropTable(
                name: "VideoComplex");

            // SecureObject and VideoComplexType come last because VideoComplex referenced both.
            migrationBuilder.DropTable(
                name: "SecureObject");

            migrationBuilder.DropTable(
                name: "VideoComplexType");
        }
    }
}
