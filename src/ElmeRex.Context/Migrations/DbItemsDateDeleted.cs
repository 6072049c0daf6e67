/*
 * Entity Framework Core migration that adds a nullable DateDeleted date-time column to the
 * VideoComplex and SecureObject tables, and removes both columns again when it is rolled back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace ElmeRex.Context.Migrations
{
    public partial class DbItemsDateDeleted : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist need no default value and start with no
            // DateDeleted value.
            migrationBuilder.AddColumn<DateTime>(
                name: "DateDeleted",
                table: "VideoComplex",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateDeleted",
                table: "SecureObject",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping both columns, which discards any dates stored in them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DateDeleted",
                table: "VideoComplex");

            migrationBuilder.DropColumn(
                name: "DateDeleted",
                table: "SecureObject");
        }
    }
}
