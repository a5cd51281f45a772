#!/bin/sh
# Builds and runs all tests. The parser resolves www.google.com and the pages' hosts, and this
# machine has no internet, so those names are mapped to 127.0.0.1, where the tests' server answers.
set -e
for host in www.google.com www.youtube.com youtu.be www.dailymotion.com www.vimeo.com www.example.org www.youporn.com; do
    grep -q "^127\.0\.0\.1 $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
dotnet test "$(dirname "$0")/Tests.csproj"
